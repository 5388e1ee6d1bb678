<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes"/>
  <xsl:template match="/">
    <div class="rss"><h4><xsl:value-of select="rss/channel/title"/></h4>
      <xsl:for-each select="rss/channel/item"><p><a href="{link}"><xsl:value-of select="title"/></a>: <xsl:value-of select="description"/></p></xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
