#!/usr/bin/env bash
# Builds mbReader, its tests and the stand-ins, starts the stand-ins and runs every test class
# in a run of its own with a fresh HOME: Mono keeps the registry, and so the trial count, there.
cd "$(dirname "$0")"
dotnet build mbReader.slnx || exit 1
. stubs/stubs.sh
RUN=$(mktemp -d)
trap stubs_stop EXIT
stubs_start "$RUN"
export MBREADER_COM1=$RUN/COM1
status=0
for CLASS in PollTests ServiceTests LicenceTests TrialTests; do
	dotnet test mbReader.slnx --no-build -e HOME="$(mktemp -d)" --filter "FullyQualifiedName~mbReader.Tests.$CLASS" || status=1
done
exit $status
