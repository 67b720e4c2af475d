/*
 * Stand-in for MAPI32.DLL's MAPISendMail (Veldetor.Core.Mail.Mapi), which on Windows hands a
 * message to the user's mail program. Here each message becomes a folder in the outbox:
 *
 *   $MAPI_OUTBOX, else $HOME/.mapi/outbox (created when missing)
 *     <seconds>-<pid>-<n>/message.txt   To:/Cc:/Bcc: lines ("name <address>"), Subject:,
 *                                       an empty line, then the text
 *     <seconds>-<pid>-<n>/<file name>   a copy of each attached file
 *
 * Returns SUCCESS_SUCCESS (0), MAPI_E_FAILURE (2) when the outbox cannot be written,
 * MAPI_E_ATTACHMENT_NOT_FOUND (11, an attached file cannot be read: nothing is written) or
 * MAPI_E_ATTACHMENT_WRITE_FAILURE (13).
 */
#include <errno.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define MAPI_E_FAILURE 2
#define MAPI_E_ATTACHMENT_NOT_FOUND 11
#define MAPI_E_ATTACHMENT_WRITE_FAILURE 13

/* The structs as Mapi.cs marshals them (ULONG is 32 bits, pointers are native). */
typedef struct {
    uint32_t ulReserved;
    uint32_t ulRecipClass;
    char *lpszName;
    char *lpszAddress;
    uint32_t ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct {
    uint32_t ulReserved;
    uint32_t flFlags;
    uint32_t nPosition;
    char *lpszPathName;
    char *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct {
    uint32_t ulReserved;
    char *lpszSubject;
    char *lpszNoteText;
    char *lpszMessageType;
    char *lpszDateReceived;
    char *lpszConversationID;
    uint32_t flFlags;
    MapiRecipDesc *lpOriginator;
    uint32_t nRecipCount;
    MapiRecipDesc *lpRecips;
    uint32_t nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

/* Creates path and its missing parents, like mkdir -p. */
static int make_dirs(char *path)
{
    char *p;

    for (p = path + 1; *p; p++) {
        if (*p == '/') {
            *p = '\0';
            if (mkdir(path, 0700) != 0 && errno != EEXIST)
                return -1;
            *p = '/';
        }
    }
    return (mkdir(path, 0700) != 0 && errno != EEXIST) ? -1 : 0;
}

static int copy_file(const char *from, const char *to)
{
    char buffer[8192];
    size_t n;
    FILE *in = fopen(from, "rb");
    FILE *out;

    if (in == NULL)
        return MAPI_E_ATTACHMENT_NOT_FOUND;
    out = fopen(to, "wb");
    if (out == NULL) {
        fclose(in);
        return MAPI_E_ATTACHMENT_WRITE_FAILURE;
    }
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    return fclose(out) == 0 ? 0 : MAPI_E_ATTACHMENT_WRITE_FAILURE;
}

uint32_t MAPISendMail(void *session, void *uiParam, MapiMessage *message, uint32_t flags,
    uint32_t reserved)
{
    static const char *classes[] = { "From", "To", "Cc", "Bcc" };
    static int count;
    char dir[4096], file[4096 + 256];
    const char *outbox = getenv("MAPI_OUTBOX");
    FILE *out;
    uint32_t i;
    int error;

    if (outbox != NULL && *outbox)
        snprintf(dir, sizeof dir, "%s", outbox);
    else
        snprintf(dir, sizeof dir, "%s/.mapi/outbox", getenv("HOME") ? getenv("HOME") : ".");
    snprintf(dir + strlen(dir), sizeof dir - strlen(dir), "/%ld-%d-%d",
        (long)time(NULL), (int)getpid(), ++count);
    for (i = 0; i < message->nFileCount; i++) {
        const char *path = message->lpFiles[i].lpszPathName;

        if (path == NULL || access(path, R_OK) != 0)
            return MAPI_E_ATTACHMENT_NOT_FOUND;
    }
    if (make_dirs(dir) != 0)
        return MAPI_E_FAILURE;

    snprintf(file, sizeof file, "%s/message.txt", dir);
    out = fopen(file, "w");
    if (out == NULL)
        return MAPI_E_FAILURE;
    for (i = 0; i < message->nRecipCount; i++) {
        MapiRecipDesc *r = &message->lpRecips[i];

        fprintf(out, "%s: %s <%s>\n", classes[r->ulRecipClass & 3],
            r->lpszName ? r->lpszName : "", r->lpszAddress ? r->lpszAddress : "");
    }
    fprintf(out, "Subject: %s\n\n%s\n", message->lpszSubject ? message->lpszSubject : "",
        message->lpszNoteText ? message->lpszNoteText : "");
    if (fclose(out) != 0)
        return MAPI_E_FAILURE;

    for (i = 0; i < message->nFileCount; i++) {
        MapiFileDesc *f = &message->lpFiles[i];
        char path[4096];

        snprintf(path, sizeof path, "%s", f->lpszPathName);
        snprintf(file, sizeof file, "%s/%s", dir,
            f->lpszFileName && *f->lpszFileName ? f->lpszFileName : basename(path));
        error = copy_file(f->lpszPathName, file);
        if (error != 0)
            return error;
    }
    return 0;
}
