<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <ul class="products"><xsl:for-each select="products/product"><li><xsl:value-of select="name"/> costs <xsl:value-of select="price"/></li></xsl:for-each></ul>
  </xsl:template>
</xsl:stylesheet>
