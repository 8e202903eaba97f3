/* Stand-in for the Windows user32.dll / kernel32.dll calls of EyeMoTMouse and the Unity scripts (Linux/X11, built with gcc) */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/syscall.h>
#include <X11/Xlib.h>
#include <X11/extensions/XTest.h>

/* user32: システムメニューは X11 に無い */
void *GetSystemMenu(void *hWnd, unsigned bRevert) { return NULL; }
unsigned RemoveMenu(void *hMenu, unsigned nPosition, unsigned wFlags) { return 0; }

/* user32: 左ボタンの押下/解放を現在のカーソル位置で XTest により送る (表示が無ければ何もしない) */
void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo)
{
    Display *d = XOpenDisplay(NULL);
    if (!d) return;
    if (dwFlags & 0x02) XTestFakeButtonEvent(d, 1, True, CurrentTime);
    if (dwFlags & 0x04) XTestFakeButtonEvent(d, 1, False, CurrentTime);
    XFlush(d);
    XCloseDisplay(d);
}

/* user32: Win32 のウィンドウは無いので列挙するものは無い */
typedef int (*EnumProc)(void *hWnd, void *lParam);
int EnumThreadWindows(int threadId, EnumProc fn, void *lParam) { return 1; }
int SetForegroundWindow(void *hWnd) { return 0; }
void *SetWindowPos(void *hWnd, int after, int x, int y, int cx, int cy, int flags) { return NULL; }
int SetWindowText(void *hWnd, const char *text) { return 0; }

/* kernel32 */
int GetCurrentThreadId(void) { return (int)syscall(SYS_gettid); }

static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n = 0;
    char *s;
    if (f) { fseek(f, 0, SEEK_END); n = ftell(f); rewind(f); }
    s = calloc(n + 1, 1);
    if (f) { n = fread(s, 1, n, f); fclose(f); }
    return s;
}

/* 行 line (長さ len) が [section] か key= かを調べる; 一致すれば値の先頭を返す */
static const char *match(const char *line, size_t len, const char *section, const char *key)
{
    size_t n = strlen(section ? section : key);
    while (len && (*line == ' ' || *line == '\t')) line++, len--;
    if (section)
        return len >= n + 2 && line[0] == '[' && !strncasecmp(line + 1, section, n) && line[n + 1] == ']' ? line : NULL;
    if (len <= n || strncasecmp(line, key, n)) return NULL;
    for (line += n, len -= n; len && (*line == ' ' || *line == '\t'); line++, len--);
    if (!len || *line != '=') return NULL;
    for (line++; *line == ' ' || *line == '\t'; line++);
    return line;
}

/* 指定セクションのキーを探す: キー行の先頭/末尾、無ければセクション末尾 (sec_end) を返す */
static const char *find(const char *s, const char *section, const char *key, const char **val, const char **end, const char **sec_end)
{
    const char *p = s, *e, *t;
    int in = 0;
    *sec_end = NULL;
    for (; *p; p = *e ? e + 1 : e) {
        e = strchr(p, '\n');
        if (!e) e = p + strlen(p);
        for (t = p; t < e && (*t == ' ' || *t == '\t'); t++);
        if (*t == '[') { in = match(p, e - p, section, NULL) != NULL; if (in) *sec_end = *e ? e + 1 : e; continue; }
        if (!in) continue;
        *sec_end = *e ? e + 1 : e;
        if ((*val = match(p, e - p, NULL, key))) { *end = e; return p; }
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, unsigned size, const char *path)
{
    char *s = read_all(path);
    const char *val, *end, *sec_end;
    size_t n;
    if (find(s, section, key, &val, &end, &sec_end)) {
        while (end > val && (end[-1] == '\r' || end[-1] == ' ' || end[-1] == '\t')) end--;
        n = end - val;
    } else {
        val = def ? def : "";
        n = strlen(val);
    }
    if (size == 0) { free(s); return 0; }
    if (n > size - 1) n = size - 1;
    memcpy(buf, val, n);
    buf[n] = 0;
    free(s);
    return (int)n;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *s = read_all(path);
    const char *val, *end, *sec_end, *line = find(s, section, key, &val, &end, &sec_end);
    FILE *f = fopen(path, "wb");
    if (!f) { free(s); return 0; }
    if (line) /* 値を置き換える */
        fprintf(f, "%.*s%s=%s%s", (int)(line - s), s, key, value ? value : "", end);
    else if (sec_end) /* セクションの末尾にキーを足す */
        fprintf(f, "%.*s%s%s=%s\n%s", (int)(sec_end - s), s, sec_end > s && sec_end[-1] != '\n' ? "\n" : "", key, value ? value : "", sec_end);
    else /* セクションとキーを足す */
        fprintf(f, "%s%s[%s]\n%s=%s\n", s, *s && s[strlen(s) - 1] != '\n' ? "\n" : "", section, key, value ? value : "");
    fclose(f);
    free(s);
    return 1;
}
