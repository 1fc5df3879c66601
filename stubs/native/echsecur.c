/* Stand-in de echsecur.dll (ATIH) : fichiers d'échange sécurisés. Le fichier produit est un zip
 * contenant chaque fichier sous son nom de base et une entrée d'intégrité (FNV-1a 64 bits sur les
 * noms et contenus, non liée à la signature produit). extract_ficsec la recalcule :
 * 0 correct, 2 fichier illisible ou non sécurisé, 7 contenu modifié, 8 écriture impossible. */
#include "fmt.h"
#include <stdint.h>
#include <zip.h>

#define ENTREE_SIG "ficsec.sig"

static uint64_t fnv(uint64_t h, const void *d, size_t n)
{
	const unsigned char *p = d;
	while (n--) { h ^= *p++; h *= 1099511628211ULL; }
	return h;
}

static uint64_t fnv_entree(uint64_t h, const char *nom, const char *d, size_t n)
{
	h = fnv(h, nom, strlen(nom) + 1);
	return fnv(h, d, n);
}

int creer_ficsec(const char *prod, const char *zipName, const char *list)
{
	char *pz = chemin(zipName), *liste = strdup(list), *f, *sv = NULL, sig[17];
	uint64_t h = 14695981039346656037ULL;
	int err, ret = 0;
	zip_t *z = zip_open(pz, ZIP_CREATE | ZIP_TRUNCATE, &err);
	(void)prod;
	free(pz);
	if (!z) { free(liste); return 7; }
	for (f = strtok_r(liste, "\n", &sv); f && ret == 0; f = strtok_r(NULL, "\n", &sv)) {
		char *p = chemin(f), *nom = strrchr(p, '/'), *d;
		FILE *fp = fopen(p, "rb");
		long n;
		nom = nom ? nom + 1 : p;
		if (!fp) { free(p); ret = 4; break; }
		fseek(fp, 0, SEEK_END); n = ftell(fp); fseek(fp, 0, SEEK_SET);
		d = malloc(n ? n : 1);
		if (fread(d, 1, n, fp) != (size_t)n) ret = 4;
		fclose(fp);
		h = fnv_entree(h, nom, d, n);
		zip_source_t *s = zip_source_buffer(z, d, n, 1);
		if (!s || zip_file_add(z, nom, s, ZIP_FL_OVERWRITE) < 0) ret = 2;
		free(p);
	}
	free(liste);
	snprintf(sig, sizeof sig, "%016llx", (unsigned long long)h);
	if (ret == 0) {
		zip_source_t *s = zip_source_buffer(z, strdup(sig), 16, 1);
		if (!s || zip_file_add(z, ENTREE_SIG, s, ZIP_FL_OVERWRITE) < 0) ret = 6;
	}
	if (ret != 0) { zip_discard(z); return ret; }
	return zip_close(z) == 0 ? 0 : 7;
}

int extract_ficsec(const char *prod, const char *zipName, const char *dir)
{
	char *pz = chemin(zipName), **noms, **donnees, sig[17] = "", calc[17];
	zip_uint64_t *tailles;
	uint64_t h = 14695981039346656037ULL;
	int err, ret = 0;
	zip_int64_t i, n;
	zip_t *z = zip_open(pz, ZIP_RDONLY, &err);
	(void)prod;
	free(pz);
	if (!z) return 2;
	n = zip_get_num_entries(z, 0);
	noms = calloc(n + 1, sizeof *noms); donnees = calloc(n + 1, sizeof *donnees); tailles = calloc(n + 1, sizeof *tailles);
	for (i = 0; i < n && ret == 0; i++) {
		zip_stat_t st;
		zip_file_t *zf;
		if (zip_stat_index(z, i, 0, &st) != 0 || !(zf = zip_fopen_index(z, i, 0))) { ret = 7; break; }
		noms[i] = strdup(st.name);
		donnees[i] = malloc(st.size + 1);
		tailles[i] = st.size;
		if (zip_fread(zf, donnees[i], st.size) != (zip_int64_t)st.size) ret = 7;
		zip_fclose(zf);
		if (ret == 0 && strcmp(noms[i], ENTREE_SIG) == 0)
			snprintf(sig, sizeof sig, "%.*s", (int)(st.size < 16 ? st.size : 16), donnees[i]);
		else if (ret == 0)
			h = fnv_entree(h, noms[i], donnees[i], st.size);
	}
	zip_close(z);
	snprintf(calc, sizeof calc, "%016llx", (unsigned long long)h);
	if (ret == 0 && !*sig) ret = 2;
	if (ret == 0 && strcmp(sig, calc) != 0) ret = 7;
	for (i = 0; i < n && ret == 0; i++) {
		char *p;
		FILE *fp;
		if (strcmp(noms[i], ENTREE_SIG) == 0) continue;
		p = joindre(dir, noms[i]);
		fp = fopen(p, "wb");
		free(p);
		if (!fp || fwrite(donnees[i], 1, tailles[i], fp) != tailles[i]) ret = 8;
		if (fp) fclose(fp);
	}
	for (i = 0; i < n; i++) { free(noms[i]); free(donnees[i]); }
	free(noms); free(donnees); free(tailles);
	return ret;
}
