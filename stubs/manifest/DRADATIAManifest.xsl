<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for the maker's manifest stylesheet (DRADATIAManifest.xsl on its server), which the
     manifest viewer (Ctrl+Alt+M, View) loads: a plain page of the manifest elements MeldeBexModel's
     ManifestSvc reads. Point the viewer at it with DRADATIA_MANIFESTXSL (see README). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes"/>
  <!-- The viewer writes the page as XML, where an empty element closes itself: title and h1 always hold text. -->

  <xsl:template match="/Manifest">
    <html>
      <head>
        <title>Manifest <xsl:value-of select="ManifestDescription"/></title>
        <style>body { font-family: sans-serif; font-size: 10pt } table { border-collapse: collapse; margin-bottom: 12px } th, td { border: 1px solid #bbb; padding: 2px 6px; text-align: left; vertical-align: top }</style>
      </head>
      <body>
        <h1>Manifest <xsl:value-of select="ManifestDescription"/></h1>
        <h2>Manifest</h2>
        <table>
          <tr><th>Element</th><th>Attributes</th><th>Value</th></tr>
          <xsl:for-each select="*[not(*)]">
            <tr><td><xsl:value-of select="name()"/></td><td><xsl:apply-templates select="@*"/></td><td><xsl:value-of select="."/></td></tr>
          </xsl:for-each>
        </table>
        <h2>Models</h2>
        <table>
          <tr><th>Name</th><th>SysObjectIds</th><th>USB PnP id</th><th>PDL</th><th>Platform</th><th>Scan</th><th>IPP queue</th><th>Drivers</th></tr>
          <xsl:for-each select="Products/Product/Model">
            <tr>
              <td><xsl:value-of select="Name"/></td>
              <td><xsl:for-each select="SysObjectIds/string"><xsl:value-of select="."/><br/></xsl:for-each></td>
              <td><xsl:value-of select="USBPnpId"/></td>
              <td><xsl:value-of select="RecommendedPdl"/></td>
              <td><xsl:value-of select="RecommendedPlatform"/></td>
              <td><xsl:value-of select="ScanManager"/> <xsl:if test="ScanTo = 'true'"> (scan to)</xsl:if></td>
              <td><xsl:value-of select="IPPQueueSupport"/></td>
              <td>
                <xsl:for-each select="Drivers/*">
                  <b><xsl:value-of select="name()"/></b>: <xsl:value-of select="Name"/>, <xsl:value-of select="DriverPdl"/>
                  <xsl:text> </xsl:text><xsl:value-of select="Version"/>: <xsl:value-of select="x64Driver"/>
                  <xsl:text> </xsl:text><xsl:value-of select="x86Driver"/><xsl:text> </xsl:text><xsl:value-of select="Arm64Driver"/><br/>
                </xsl:for-each>
              </td>
            </tr>
          </xsl:for-each>
        </table>
        <xsl:apply-templates select="ScanManagers | SideLoad | PassthroughSoftware | AlternateDriverNames | Telemetry"/>
      </body>
    </html>
  </xsl:template>

  <!-- The lists: one row per entry, its attributes and its child elements. -->
  <xsl:template match="ScanManagers | SideLoad | PassthroughSoftware | AlternateDriverNames | Telemetry">
    <h2><xsl:value-of select="name()"/> <xsl:text> </xsl:text><xsl:apply-templates select="@*"/></h2>
    <table>
      <xsl:for-each select="*">
        <tr>
          <td><xsl:apply-templates select="@*"/></td>
          <td><xsl:for-each select="*"><xsl:value-of select="name()"/>: <xsl:value-of select="."/><br/></xsl:for-each></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <xsl:template match="@*">
    <xsl:value-of select="name()"/>=<xsl:value-of select="."/><xsl:text> </xsl:text>
  </xsl:template>
</xsl:stylesheet>
