-- Base de LEDDA (sys/bd/datim.mdb) : base SQLite lue par le stand-in Jet (stubs/JetOleDb).
-- Le build la crée à partir de ce script ; les autres tables sont créées par le programme.
CREATE TABLE Config (cheminfe TEXT, FINESS TEXT, annee TEXT, periode TEXT, ssr TEXT, longsej TEXT, psy TEXT, statut TEXT, typetab TEXT, signref TEXT, signdata TEXT, chemintrt TEXT, RepGENRSA TEXT, RepAGRAF TEXT);
INSERT INTO Config VALUES ('', '', '', '', '', '', '', '', '', '', '', '', '', '');
CREATE TABLE RES_EXTRACT (NOBS INTEGER, CPT SMALLINT);
CREATE TABLE RES_RSA_ELUS (NOTEST SMALLINT, NOBS INTEGER);
CREATE TABLE T_RESULDATIM (TEST SMALLINT, VALEUR DOUBLE, MOY DOUBLE, STD DOUBLE, ALERTE SMALLINT, SCORE DOUBLE);
