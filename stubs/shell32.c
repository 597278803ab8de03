/* Windows のシェル shell32.dll の代わり(Linux/Mono 用の仮のもの)。
 * ICON.RetIconNumber が呼ぶ ExtractAssociatedIcon だけを持ち、
 * 関連付けの代わりに無地の 16x16 アイコンを libgdiplus で作って返す。 */
#include <stddef.h>
#include <stdint.h>

typedef void GpBitmap;
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, GpBitmap **bitmap);
extern int GdipCreateHICONFromBitmap(GpBitmap *bitmap, void **hicon);
extern int GdipDisposeImage(GpBitmap *image);

#define PixelFormat32bppARGB 0x26200A

void *ExtractAssociatedIcon(void *hInst, const char *lpIconPath, int *lpiIcon)
{
	static uint32_t pixels[16 * 16];
	GpBitmap *bitmap = NULL;
	void *hicon = NULL;
	size_t i;

	for(i = 0; i < 16 * 16; i++)
	{
		pixels[i] = 0xFFE8E8E8;
	}
	if(GdipCreateBitmapFromScan0(16, 16, 16 * 4, PixelFormat32bppARGB, (unsigned char *)pixels, &bitmap) != 0)
	{
		return NULL;
	}
	GdipCreateHICONFromBitmap(bitmap, &hicon);
	GdipDisposeImage(bitmap);
	return hicon;
}
