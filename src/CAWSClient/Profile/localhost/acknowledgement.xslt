<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" />
  <xsl:template match="/*">
    <xsl:value-of select="concat('Function: ', @Function, '&#10;')" />
    <xsl:for-each select="Param">
      <xsl:value-of select="concat(@Name, ' (', @Type, '): ', ., '&#10;')" />
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
