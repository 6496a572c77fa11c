/* Stand-in for PandorasAutomation64.dll, the native automation library of the host program.
 * Built by build.sh into libPandorasAutomation64.so, which mono loads for
 * DllImport("PandorasAutomation64.dll"). It copies mesh files and remembers the DMX ids set on
 * clones; it knows nothing else of a project. */
#include <stdbool.h>
#include <stdio.h>

enum { NO_ERROR = 0, SOURCE_MESH_NOT_FOUND = 1, MESH_COPY_FAILED = 2, MAX_RECORDS = 1024 };

static int last_error = NO_ERROR;
static int record_count;
static struct { int folder_id, dmx_id; } records[MAX_RECORDS];

bool AutoCloneCMesh(const char *source, const char *target, bool setDmxIds, int dmxFolderId, int dmxId)
{
    FILE *in = fopen(source, "rb");
    if (!in) { last_error = SOURCE_MESH_NOT_FOUND; return false; }
    FILE *out = fopen(target, "wb");
    if (!out) { fclose(in); last_error = MESH_COPY_FAILED; return false; }

    char buffer[65536];
    size_t n;
    bool ok = true;
    while (ok && (n = fread(buffer, 1, sizeof buffer, in)) > 0)
        ok = fwrite(buffer, 1, n, out) == n;
    ok = ok && !ferror(in);
    fclose(in);
    ok = fclose(out) == 0 && ok;
    if (!ok) { remove(target); last_error = MESH_COPY_FAILED; return false; }

    if (setDmxIds && record_count < MAX_RECORDS) {
        records[record_count].folder_id = dmxFolderId;
        records[record_count].dmx_id = dmxId;
        record_count++;
    }
    last_error = NO_ERROR;
    return true;
}

bool AutoGetResourceMetaDataAreValidByDmxId(int dmxFolderId, int dmxId)
{
    for (int i = 0; i < record_count; i++)
        if (records[i].folder_id == dmxFolderId && records[i].dmx_id == dmxId)
            return true;
    return false;
}

int AutoGetLastError(void)
{
    return last_error;
}
