/*
 * Stand-in for iosthirdappsqlite, the native scanner that AppRecover.Scan
 * (src/Recovery/AppInfoRecovery.cs) calls to find live and deleted records in
 * app databases (WhatsApp, Viber, Kik, Line). The real library can't be had.
 * This one only checks that the path opens as an SQLite database (its 16-byte
 * header "SQLite format 3\0"): it answers Successe if so, ScanError if not, and
 * reports no records (the callback is never called).
 * The build compiles it to libiosthirdappsqlite.so beside Backend.exe.
 */
#include <stdio.h>
#include <string.h>

/* ScanResult in src/Recovery/IDevice.cs */
enum { Successe = 0, ScanError = 2 };

int IOSAPPScan(const char *path, void *pcallback, int scanDeleted, int dbType)
{
	char header[16];
	FILE *file;
	size_t read;

	if (path == NULL || (file = fopen(path, "rb")) == NULL)
		return ScanError;
	read = fread(header, 1, sizeof(header), file);
	fclose(file);
	if (read != sizeof(header) || memcmp(header, "SQLite format 3", 16) != 0)
		return ScanError;
	return Successe;
}
