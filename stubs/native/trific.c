/* Stand-in de trific.dll (ATIH) : tri stable des lignes d'un fichier décrit par un .ssp
 * INPUTFILE(..) OUTPUTFILE(..) FILETYPE(DELIMITED,"sep champ","sep enreg") KEY(String,ASC|DESC,champ,début,longueur)... */
#include "fmt.h"
#include <stdint.h>

typedef struct { int desc, champ, debut, longueur; } cle;
static cle cles[16];
static int ncles;
static char sep;
static char **lignes;

/* partie de la clé k dans la ligne l (champ découpé par sep, sauf si sep vaut 0) */
static void extraire(const char *l, const cle *k, char *dst)
{
	int c = 0, n;
	const char *d = l, *f;
	while (sep && c < k->champ && (d = strchr(d, sep)) != NULL) { d++; c++; }
	if (!d) d = "";
	f = sep ? strchr(d, sep) : NULL;
	n = f ? (int)(f - d) : (int)strlen(d);
	if (k->debut >= n) { *dst = 0; return; }
	n -= k->debut;
	if (n > k->longueur) n = k->longueur;
	memcpy(dst, d + k->debut, n);
	dst[n] = 0;
}

static int comparer(const void *a, const void *b)
{
	int ia = *(const int *)a, ib = *(const int *)b, i, r;
	char ka[1024], kb[1024];
	for (i = 0; i < ncles; i++) {
		extraire(lignes[ia], &cles[i], ka);
		extraire(lignes[ib], &cles[i], kb);
		r = strcmp(ka, kb);
		if (r) return cles[i].desc ? -r : r;
	}
	return ia - ib;
}

int trific(const char *ssp, uint64_t *lus, uint64_t *ecrits)
{
	char *p, l[2048], entree[1024] = "", sortie[1024] = "", sens[8], fs[16] = "";
	FILE *fp = ouvrir_texte(ssp), *fin, *fout;
	int n = 0, cap = 1024, i, *ordre, crlf = 0;
	char *buf = malloc(MAX_LIG);
	*lus = *ecrits = 0;
	if (!fp) return 1;
	ncles = 0;
	sep = 0;
	while (fgets(l, sizeof l, fp)) {
		cle *k = &cles[ncles];
		sans_fin_ligne(l);
		sscanf(l, "INPUTFILE(%1023[^)])", entree);
		sscanf(l, "OUTPUTFILE(%1023[^)])", sortie);
		if (sscanf(l, "FILETYPE(DELIMITED,\"%15[^\"]\"", fs) == 1) sep = (char)strtol(fs, NULL, 16);
		if (ncles < 16 && sscanf(l, "KEY(String,%7[^,],%d,%d,%d)", sens, &k->champ, &k->debut, &k->longueur) == 4) {
			k->desc = strcmp(sens, "DESC") == 0;
			ncles++;
		}
	}
	fclose(fp);
	fin = ouvrir_texte(entree);
	if (!fin) return 2;
	lignes = malloc(cap * sizeof *lignes);
	while (fgets(buf, MAX_LIG, fin)) {
		size_t m = strlen(buf);
		crlf = m > 1 && buf[m - 2] == '\r';
		sans_fin_ligne(buf);
		if (n == cap) lignes = realloc(lignes, (cap *= 2) * sizeof *lignes);
		lignes[n++] = strdup(buf);
	}
	fclose(fin);
	ordre = malloc((n + 1) * sizeof *ordre);
	for (i = 0; i < n; i++) ordre[i] = i;
	qsort(ordre, n, sizeof *ordre, comparer);
	p = chemin(sortie);
	fout = fopen(p, "w");
	free(p);
	if (!fout) return 3;
	for (i = 0; i < n; i++) {
		fprintf(fout, "%s%s", lignes[ordre[i]], crlf ? "\r\n" : "\n");
		free(lignes[ordre[i]]);
	}
	fclose(fout);
	free(lignes); free(ordre); free(buf);
	*lus = *ecrits = (uint64_t)n;
	return 0;
}
