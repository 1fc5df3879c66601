<?xml version="1.0" encoding="ISO-8859-1"?>
<!-- Rapport du module A : chaque table du fichier XML affichée en tableau -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/List">
    <html>
      <head><title>LEDDA - Module A</title></head>
      <body>
        <xsl:for-each select="*">
          <table border="1">
            <tr><xsl:for-each select="*[1]/*"><th><xsl:value-of select="name()" /></th></xsl:for-each></tr>
            <xsl:for-each select="*">
              <tr><xsl:for-each select="*"><td><xsl:value-of select="." /></td></xsl:for-each></tr>
            </xsl:for-each>
          </table>
          <br />
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
