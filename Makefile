# Builds CaretProbe.exe and the Windows stand-ins in stubs/ into build/.
build:
	dotnet build src -o build
	dotnet build stubs/UIAutomationClient -o build
	gcc -shared -fPIC -o build/libuser32.so stubs/user32/user32.c

test: build
	dotnet test tests

.PHONY: build test
