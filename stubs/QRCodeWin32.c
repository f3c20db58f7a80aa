/* Stand-in for the Windows-only QRCodeWin32.dll: the eight functions that Program.cs calls.
 * The encoding is handed on to Debian's libqrencode (8-bit mode). Not honoured: the mask
 * (libqrencode picks it), orientation, border style, and the target (only the screen exists). */
#include <qrencode.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *message;
static unsigned char back[3], bar[3];   /* blue, green, red, as BMP stores them */
static int version, level, module = 1;
static int width, height;
static QRcode *code;

int QRSetMessage(const char *Message)
{
    free(message);
    message = strdup(Message);
    return message == NULL;
}

int QRSetBackColor(unsigned short red, unsigned short green, unsigned short blue)
{
    back[0] = blue, back[1] = green, back[2] = red;
    return 0;
}

int QRSetBarColor(unsigned short red, unsigned short green, unsigned short blue)
{
    bar[0] = blue, bar[1] = green, bar[2] = red;
    return 0;
}

/* Version 0: the smallest that fits, else at least that one; Level 0 to 3: L, M, Q, H. */
int QRConfigure(unsigned short Version, unsigned short Level, unsigned short Mask)
{
    version = Version;
    level = Level;
    return 0;
}

/* ModuleSize is in inches; the screen has 96 dots an inch. */
int QRAppearance(double ModuleSize, unsigned short Orientation, unsigned short BorderStyle)
{
    module = (int)(ModuleSize * 96 + 0.5);
    if (module < 1)
        module = 1;
    return 0;
}

/* The symbol's size in pixels, with a quiet zone of 4 modules on each side. */
int QRGetActualSize(int ScreenIsTarget, unsigned short TargetHDC,
                    unsigned short *ActualWidth, unsigned short *ActualHeight)
{
    QRcode_free(code);
    code = QRcode_encodeData(strlen(message), (unsigned char *)message, version, level);
    if (code == NULL)
        return 1;
    ActualWidth[0] = ActualHeight[0] = (code->width + 8) * module;
    return 0;
}

int QRSetSize(unsigned short Width, unsigned short Height)
{
    width = Width;
    height = Height;
    return 0;
}

static void put(FILE *f, unsigned long value, int bytes)
{
    while (bytes--)
        fputc(value & 255, f), value >>= 8;
}

/* A 24-bit BMP of the set size, the symbol centred on the background. */
int QRSaveAsBMP(const char *FileName)
{
    FILE *f = code ? fopen(FileName, "wb") : NULL;
    int stride = (width * 3 + 3) & ~3, side, x, y;

    if (f == NULL)
        return 1;
    side = code->width * module;
    fputs("BM", f);
    put(f, 54 + stride * height, 4), put(f, 0, 4), put(f, 54, 4);
    put(f, 40, 4), put(f, width, 4), put(f, height, 4), put(f, 1, 2), put(f, 24, 2);
    put(f, 0, 4), put(f, stride * height, 4), put(f, 3780, 4), put(f, 3780, 4), put(f, 0, 8);
    for (y = height - 1; y >= 0; y--) {   /* rows go bottom-up */
        int dy = y - (height - side) / 2;
        for (x = 0; x < width; x++) {
            int dx = x - (width - side) / 2;
            int dark = dx >= 0 && dy >= 0 && dx / module < code->width && dy / module < code->width
                && code->data[dy / module * code->width + dx / module] & 1;
            fwrite(dark ? bar : back, 1, 3, f);
        }
        put(f, 0, stride - width * 3);
    }
    return fclose(f) != 0;
}
