<?xml version="1.0" encoding="utf-8"?>
<!-- Used by `upload` before posting: an unencapsulated ioc (an ioc document element) is wrapped in the resource
     element the controller stores, named after its short description; a resource is copied as it is. -->
<xsl:stylesheet version="1.0"
                xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:mioc="http://schemas.quarizo.com/2010/ioc"
                exclude-result-prefixes="mioc">
  <xsl:output method="xml" indent="no" />
  <xsl:template match="/">
    <xsl:choose>
      <xsl:when test="mioc:ioc">
        <resource name="{mioc:ioc/mioc:short_description}">
          <xsl:copy-of select="mioc:ioc" />
        </resource>
      </xsl:when>
      <xsl:otherwise>
        <xsl:copy-of select="node()" />
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
