/* Stand-in des bibliothèques ATIH (partie commune) : chemins Windows et fichiers .fmt / schema.ini.
 * Les chemins reçus peuvent contenir des '\' : ils sont ramenés à '/' comme le fait MONO_IOMAP. */
#ifndef LEDDA_FMT_H
#define LEDDA_FMT_H
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_CHAMPS 64
#define MAX_LIG 65536

typedef struct { char nom[64]; int debut; int largeur; char type[16]; } champ;
typedef struct { champ c[MAX_CHAMPS]; int n; } format;

/* copie le chemin en remplaçant '\' par '/' */
static char *chemin(const char *s)
{
	char *r = strdup(s), *p;
	for (p = r; *p; p++)
		if (*p == '\\') *p = '/';
	return r;
}

/* ouvre un fichier texte en lecture, sans l'éventuel BOM UTF-8 qu'écrit Encoding.Default sous Mono */
static FILE *ouvrir_texte(const char *fic)
{
	char *p = chemin(fic);
	FILE *fp = fopen(p, "r");
	free(p);
	if (fp && !(fgetc(fp) == 0xEF && fgetc(fp) == 0xBB && fgetc(fp) == 0xBF)) rewind(fp);
	return fp;
}

static char *joindre(const char *rep, const char *nom)
{
	char *r = malloc(strlen(rep) + strlen(nom) + 2), *p;
	sprintf(r, "%s/%s", rep, nom);
	for (p = r; *p; p++)
		if (*p == '\\') *p = '/';
	return r;
}

static void sans_fin_ligne(char *l)
{
	size_t n = strlen(l);
	while (n > 0 && (l[n - 1] == '\n' || l[n - 1] == '\r')) l[--n] = 0;
}

/* NOM;DEBUT;LARGEUR[;TYPE] ; renvoie -1 si le fichier est illisible */
static int lire_format(const char *fic, format *f)
{
	char l[1024];
	FILE *fp = ouvrir_texte(fic);
	f->n = 0;
	if (!fp) return -1;
	while (fgets(l, sizeof l, fp) && f->n < MAX_CHAMPS) {
		champ *c = &f->c[f->n];
		sans_fin_ligne(l);
		strcpy(c->type, "Char");
		if (sscanf(l, "%63[^;];%d;%d;%15s", c->nom, &c->debut, &c->largeur, c->type) >= 3) f->n++;
	}
	fclose(fp);
	return 0;
}

/* fin (1-based) du dernier champ : longueur de la partie décrite */
static int longueur(const format *f)
{
	int i, m = 0;
	for (i = 0; i < f->n; i++)
		if (f->c[i].debut + f->c[i].largeur - 1 > m) m = f->c[i].debut + f->c[i].largeur - 1;
	return m;
}

static int indice(const format *f, const char *nom)
{
	int i;
	for (i = 0; i < f->n; i++)
		if (strcmp(f->c[i].nom, nom) == 0) return i;
	return -1;
}

/* écrit la valeur du champ, sans les blancs de début et de fin, lue à partir de base */
static void ecrire_champ(FILE *out, const char *l, int base, const champ *c)
{
	int n = (int)strlen(l), d = base + c->debut - 1, e = d + c->largeur;
	if (e > n) e = n;
	while (d < e && l[d] == ' ') d++;
	while (e > d && l[e - 1] == ' ') e--;
	if (d < e) fwrite(l + d, 1, e - d, out);
}

static void ecrire_colonne(FILE *s, int i, const champ *c)
{
	if (strcmp(c->type, "Long") == 0 || strcmp(c->type, "Double") == 0)
		fprintf(s, "col%d=%s %s\n", i, c->nom, c->type);
	else
		fprintf(s, "col%d=%s Char Width %d\n", i, c->nom, c->largeur);
}

/* remplace (ou ajoute) la section [nom] de rep/schema.ini : délimiteur '|', colonnes de f,
 * précédées de la colonne cle si elle est donnée (elle est alors omise de f) */
static int section_schema(const char *rep, const char *nom, const champ *cle, const format *f)
{
	char *fic = joindre(rep, "schema.ini"), l[1024], entete[512];
	char *ancien = NULL;
	size_t taille = 0;
	int garder = 1, i, n = 1;
	FILE *fp = fopen(fic, "r"), *mem = open_memstream(&ancien, &taille);
	snprintf(entete, sizeof entete, "[%s]", nom);
	if (fp) {
		while (fgets(l, sizeof l, fp)) {
			char t[1024];
			strcpy(t, l);
			sans_fin_ligne(t);
			if (t[0] == '[') garder = strcasecmp(t, entete) != 0;
			if (garder) fputs(l, mem);
		}
		fclose(fp);
	}
	fclose(mem);
	fp = fopen(fic, "w");
	free(fic);
	if (!fp) { free(ancien); return -1; }
	fwrite(ancien, 1, taille, fp);
	free(ancien);
	fprintf(fp, "%s\nColNameHeader=False\nFormat=Delimited(|)\n", entete);
	if (cle) ecrire_colonne(fp, n++, cle);
	for (i = 0; i < f->n; i++)
		if (!cle || strcmp(f->c[i].nom, cle->nom) != 0) ecrire_colonne(fp, n++, &f->c[i]);
	fclose(fp);
	return 0;
}
#endif
