<?xml version="1.0" ?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:param name="title" />
	<xsl:param name="name" />
	<xsl:template match="/">
		<commands>
			<command name="vars">
				<connection type="empty" />
				<statement name="title"><xsl:value-of select="$title" /></statement>
				<statement name="name"><xsl:value-of select="$name" /></statement>
			</command>
		</commands>
	</xsl:template>
</xsl:stylesheet>
