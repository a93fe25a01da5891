<?xml version="1.0" encoding="utf-8"?>
<!-- HTML view of a report XML (RapportGenerator, RapportVisningEnum.Html, EmployeeInformationReport): the texts of the report
     header, then each element holding Row elements as a table, one table row per Row and one cell
     per column. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/">
    <html>
      <head>
        <meta charset="utf-8"/>
        <title><xsl:value-of select="/*/header"/></title>
      </head>
      <body>
        <xsl:apply-templates select="/*/*[not(*)]"/>
        <xsl:apply-templates select="/*/*[*]"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*[Row | RowWithLine]">
    <table border="1" cellspacing="0" cellpadding="2">
      <xsl:apply-templates select="Row | RowWithLine" mode="row"/>
    </table>
  </xsl:template>

  <xsl:template match="Row | RowWithLine" mode="row">
    <tr>
      <xsl:for-each select="*">
        <td>
          <xsl:if test="@numeric = '1'"><xsl:attribute name="align">right</xsl:attribute></xsl:if>
          <xsl:choose>
            <xsl:when test="../@bold = '1'"><b><xsl:value-of select="."/></b></xsl:when>
            <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
          </xsl:choose>
        </td>
      </xsl:for-each>
    </tr>
  </xsl:template>

  <xsl:template match="*[not(*)]">
    <xsl:if test="normalize-space(.) != ''">
      <p><xsl:value-of select="."/></p>
    </xsl:if>
  </xsl:template>

  <xsl:template match="*">
    <xsl:apply-templates select="*"/>
  </xsl:template>
</xsl:stylesheet>
