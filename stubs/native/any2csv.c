/* Stand-in de any2csv.dll (ATIH) : découpe un fichier à largeur fixe selon un .fmt
 * en un fichier délimité par '|' (outDir/outName) et écrit sa section de outDir/schema.ini. */
#include "fmt.h"

int any2csv(const char *in, const char *outName, const char *outDir, const char *fmt)
{
	format f;
	char *pout = joindre(outDir, outName), *l = malloc(MAX_LIG);
	FILE *fin = ouvrir_texte(in), *fout = NULL;
	int i, ret = 0;
	if (lire_format(fmt, &f) != 0 || f.n == 0) ret = 1;
	else if (!fin) ret = 2;
	else if (!(fout = fopen(pout, "w"))) ret = 3;
	else {
		while (fgets(l, MAX_LIG, fin)) {
			sans_fin_ligne(l);
			if (!*l) continue;
			for (i = 0; i < f.n; i++) {
				if (i) fputc('|', fout);
				ecrire_champ(fout, l, 0, &f.c[i]);
			}
			fputc('\n', fout);
		}
		if (section_schema(outDir, outName, NULL, &f) != 0) ret = 3;
	}
	if (fin) fclose(fin);
	if (fout) fclose(fout);
	free(pout); free(l);
	return ret;
}
