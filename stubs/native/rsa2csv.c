/* Stand-in de rsa2csv.dll (ATIH) : éclate un fichier de RSA au format DATIM (partie fixe, DAS de 6,
 * actes de 10) en rsa_fix.txt, rsa_var.txt (une ligne par RSA), rsa_dia.txt (un DAS par ligne) et
 * rsa_act.txt (un acte par ligne), chaque ligne commençant par NOBS, avec leurs sections de schema.ini. */
#include "fmt.h"

static void ligne(FILE *out, const char *l, int base, const champ *nobs, const format *f)
{
	int i;
	ecrire_champ(out, l, 0, nobs);
	for (i = 0; i < f->n; i++) {
		if (strcmp(f->c[i].nom, nobs->nom) == 0) continue;
		fputc('|', out);
		ecrire_champ(out, l, base, &f->c[i]);
	}
	fputc('\n', out);
}

static long nombre(const char *l, const champ *c)
{
	char v[32] = "";
	int n = (int)strlen(l), d = c->debut - 1, w = c->largeur;
	if (d >= n || w > 31) return 0;
	if (d + w > n) w = n - d;
	memcpy(v, l + d, w);
	v[w] = 0;
	return atol(v);
}

int rsa2csv(const char *in, const char *outDir, const char *fmtFix, const char *fmtDia, const char *fmtAct, const char *fmtVar)
{
	format ffix, fdia, fact, fvar;
	const char *noms[4] = { "rsa_fix.txt", "rsa_var.txt", "rsa_dia.txt", "rsa_act.txt" };
	format *fmts[4] = { &ffix, &fvar, &fdia, &fact };
	FILE *out[4] = { 0 }, *fin;
	char *p, *l;
	int i, k, lfix, ldia, lact, inobs, idas, iact, ret = 0;
	if (lire_format(fmtFix, &ffix) || lire_format(fmtDia, &fdia) || lire_format(fmtAct, &fact) || lire_format(fmtVar, &fvar))
		return 1;
	inobs = indice(&ffix, "NOBS"); idas = indice(&ffix, "NBDAS"); iact = indice(&ffix, "NBACT");
	if (inobs < 0 || idas < 0 || iact < 0) return 1;
	lfix = longueur(&ffix); ldia = longueur(&fdia); lact = longueur(&fact);
	fin = ouvrir_texte(in);
	if (!fin) return 2;
	for (i = 0; i < 4; i++) {
		p = joindre(outDir, noms[i]);
		out[i] = fopen(p, "w");
		free(p);
		if (!out[i]) ret = 3;
	}
	l = malloc(MAX_LIG);
	while (ret == 0 && fgets(l, MAX_LIG, fin)) {
		long nbdas, nbact;
		sans_fin_ligne(l);
		if ((int)strlen(l) < lfix) continue;
		nbdas = nombre(l, &ffix.c[idas]);
		nbact = nombre(l, &ffix.c[iact]);
		ligne(out[0], l, 0, &ffix.c[inobs], &ffix);
		ligne(out[1], l, 0, &ffix.c[inobs], &fvar);
		for (k = 0; k < nbdas; k++)
			ligne(out[2], l, lfix + k * ldia, &ffix.c[inobs], &fdia);
		for (k = 0; k < nbact; k++)
			ligne(out[3], l, lfix + (int)nbdas * ldia + k * lact, &ffix.c[inobs], &fact);
	}
	free(l);
	fclose(fin);
	for (i = 0; i < 4; i++)
		if (out[i]) fclose(out[i]);
	for (i = 0; ret == 0 && i < 4; i++)
		if (section_schema(outDir, noms[i], &ffix.c[inobs], fmts[i]) != 0) ret = 3;
	return ret;
}
