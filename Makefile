# Builds the site's assembly into src/bin/; `make start` serves src/, `make test` runs the tests.
SOURCES = $(wildcard src/*.cs stubs/*.cs)

src/bin/xmlbysql.dll: $(SOURCES)
	mkdir -p src/bin
	mcs -target:library -nowarn:0436,0618 -out:$@ -r:System.Web.dll -r:System.Data.dll -r:System.Xml.dll -r:System.Configuration.dll $(SOURCES)

start: src/bin/xmlbysql.dll
	./serve src

test: src/bin/xmlbysql.dll
	tests/run

.PHONY: start test
