/*
 * Stand-in for shell32.dll's SHGetFileInfo with SHGFI_ICON (Veldetor.Core.FileIcon): puts a
 * blank icon of the size asked for (16 pixels with SHGFI_SMALLICON, else 32) into hIcon.
 * Under Mono an icon handle is a libgdiplus image, so the icon is a transparent 32bpp ARGB
 * GpBitmap made with libgdiplus. Returns non-zero on success, 0 when no icon could be made.
 */
#include <stdint.h>
#include <stddef.h>

#define SHGFI_ICON 0x100
#define SHGFI_SMALLICON 0x1
#define PixelFormat32bppARGB 0x26200A
#define GdiplusNotInitialized 18

/* The caller's SHFILEINFO: only hIcon is filled in. */
typedef struct {
    void *hIcon;
    intptr_t iIcon;
    uint32_t dwAttributes;
} SHFILEINFO;

typedef struct {
    uint32_t GdiplusVersion;
    void *DebugEventCallback;
    int SuppressBackgroundThread;
    int SuppressExternalCodecs;
} GdiplusStartupInput;

/* libgdiplus (flat GDI+ API), declared here as it ships no header. */
extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format,
    unsigned char *scan0, void **bitmap);

intptr_t SHGetFileInfo(const char *path, uint32_t attributes, SHFILEINFO *info,
    uint32_t size, uint32_t flags)
{
    int pixels = (flags & SHGFI_SMALLICON) ? 16 : 32;
    void *bitmap = NULL;
    int status;

    if (!(flags & SHGFI_ICON))
        return 0;

    status = GdipCreateBitmapFromScan0(pixels, pixels, 0, PixelFormat32bppARGB, NULL, &bitmap);
    if (status == GdiplusNotInitialized) {
        GdiplusStartupInput input = { 1, NULL, 0, 0 };
        uintptr_t token;

        GdiplusStartup(&token, &input, NULL);
        status = GdipCreateBitmapFromScan0(pixels, pixels, 0, PixelFormat32bppARGB, NULL, &bitmap);
    }
    if (status != 0)
        return 0;

    info->hIcon = bitmap;
    return 1;
}
