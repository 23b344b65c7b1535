# Builds the ProjectWise stand-in (stubs/), its sample datasource, the module, the example
# and the tests; `make test` runs the tests under Mono.
BUILD := build
CFLAGS := -shared -fPIC -Wall -O2
STUBS := $(BUILD)/libdmscli.so $(BUILD)/libdmsgen.so $(BUILD)/libdmawin.so $(BUILD)/libPWSearchWrapperX64.so

export LD_LIBRARY_PATH := $(CURDIR)/$(BUILD):$(LD_LIBRARY_PATH)
export ALROLOR_SAMPLE_DB := $(CURDIR)/$(BUILD)/sample.db

all: $(STUBS) $(BUILD)/sample.db
	dotnet build examples/AlroLorHost/AlroLorHost.csproj

test: $(STUBS) $(BUILD)/sample.db
	dotnet test tests/AlroLor.Tests/AlroLor.Tests.csproj

$(BUILD)/libdmscli.so: stubs/dmscli.c stubs/pwstub.h
	mkdir -p $(BUILD)
	gcc $(CFLAGS) -o $@ $< -lsqlite3

$(BUILD)/lib%.so: stubs/%.c stubs/pwstub.h $(BUILD)/libdmscli.so
	gcc $(CFLAGS) -o $@ $< -L$(BUILD) -ldmscli -lsqlite3

$(BUILD)/libPWSearchWrapperX64.so: stubs/pwsearch.c stubs/pwstub.h $(BUILD)/libdmscli.so
	gcc $(CFLAGS) -o $@ $< -L$(BUILD) -ldmscli -lsqlite3

$(BUILD)/sample.db: stubs/schema.sql stubs/sample.sql
	rm -f $@
	cat $^ | sqlite3 $@

clean:
	rm -rf $(BUILD)

.PHONY: all test clean
