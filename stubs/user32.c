/*
 * Stand-in for user32.dll's DestroyIcon (Veldetor.Core.FileIcon): frees an icon handle that
 * SHGetFileInfo (shell32.c) made. Under Mono an icon handle is a libgdiplus image, so it is
 * disposed with libgdiplus. Returns non-zero on success.
 */

/* libgdiplus (flat GDI+ API), declared here as it ships no header. */
extern int GdipDisposeImage(void *image);

int DestroyIcon(void *icon)
{
    return GdipDisposeImage(icon) == 0;
}
