<?xml version="1.0" encoding="utf-8"?>
<!-- buildnotes (Settings.BuildNotesXslt): the newest release of a release-history file as plain-text build notes.
     The history is kept newest first (updatehistory inserts at the top), so the first Release is the newest. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:template match="/ReleaseHistory">
    <xsl:variable name="release" select="Release[1]"/>
    <xsl:value-of select="concat(@ProductTitle, ' ', @ProductName, '-', $release/@Version, '&#10;&#10;')"/>
    <xsl:if test="$release/Notes">
      <xsl:value-of select="concat('NOTE: ', $release/Notes, '&#10;&#10;')"/>
    </xsl:if>
    <xsl:call-template name="section">
      <xsl:with-param name="title" select="'New'"/>
      <xsl:with-param name="items" select="$release/NewFeatures/NewFeature"/>
    </xsl:call-template>
    <xsl:call-template name="section">
      <xsl:with-param name="title" select="'Fixed'"/>
      <xsl:with-param name="items" select="$release/FixedIssues/FixedIssue"/>
    </xsl:call-template>
    <xsl:call-template name="section">
      <xsl:with-param name="title" select="'Known Issues'"/>
      <xsl:with-param name="items" select="$release/KnownIssues/KnownIssue"/>
    </xsl:call-template>
  </xsl:template>
  <xsl:template name="section">
    <xsl:param name="title"/>
    <xsl:param name="items"/>
    <xsl:if test="$items">
      <xsl:value-of select="concat($title, '&#10;')"/>
      <xsl:for-each select="$items">
        <xsl:value-of select="concat('* ', Description, '&#10;')"/>
        <xsl:for-each select="Note">
          <xsl:value-of select="concat('  - ', ., '&#10;')"/>
        </xsl:for-each>
      </xsl:for-each>
      <xsl:text>&#10;</xsl:text>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
