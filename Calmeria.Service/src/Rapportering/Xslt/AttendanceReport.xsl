<?xml version="1.0" encoding="utf-8"?>
<!-- XSL-FO view of a report XML for the PDF renderer (RapportGenerator, RapportVisningEnum.Pdf, AttendanceReport):
     the texts of the report header as blocks, then each element holding Row elements as a table,
     one table row per Row and one cell per column. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:fo="http://www.w3.org/1999/XSL/Format">
  <xsl:output method="xml" encoding="utf-8" indent="yes"/>

  <xsl:template match="/">
    <fo:root>
      <fo:layout-master-set>
        <fo:simple-page-master master-name="A4" page-height="29.7cm" page-width="21cm" margin="1.5cm">
          <fo:region-body/>
        </fo:simple-page-master>
      </fo:layout-master-set>
      <fo:page-sequence master-reference="A4">
        <fo:flow flow-name="xsl-region-body" font-family="Helvetica" font-size="10pt">
          <xsl:apply-templates select="/*/*[not(*)]"/>
          <xsl:apply-templates select="/*/*[*]"/>
        </fo:flow>
      </fo:page-sequence>
    </fo:root>
  </xsl:template>

  <xsl:template match="*[Row | RowWithLine]">
    <fo:table width="100%">
      <fo:table-body>
        <xsl:apply-templates select="Row | RowWithLine" mode="row"/>
      </fo:table-body>
    </fo:table>
  </xsl:template>

  <xsl:template match="Row | RowWithLine" mode="row">
    <fo:table-row>
      <xsl:if test="@bold = '1'"><xsl:attribute name="font-weight">bold</xsl:attribute></xsl:if>
      <xsl:for-each select="*">
        <fo:table-cell>
          <fo:block>
            <xsl:if test="@numeric = '1'"><xsl:attribute name="text-align">end</xsl:attribute></xsl:if>
            <xsl:value-of select="."/>
          </fo:block>
        </fo:table-cell>
      </xsl:for-each>
      <xsl:if test="not(*)">
        <fo:table-cell><fo:block/></fo:table-cell>
      </xsl:if>
    </fo:table-row>
  </xsl:template>

  <xsl:template match="*[not(*)]">
    <xsl:if test="normalize-space(.) != ''">
      <fo:block><xsl:value-of select="."/></fo:block>
    </xsl:if>
  </xsl:template>

  <xsl:template match="*">
    <xsl:apply-templates select="*"/>
  </xsl:template>
</xsl:stylesheet>
