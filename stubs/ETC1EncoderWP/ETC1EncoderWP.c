/* Stand-in for the native ETC1EncoderWP plug-in: compresses RGBA32 pixels, level by level, into ETC1 blocks. */
#include <stdlib.h>
#include <string.h>

typedef struct
{
	int width, height, mipmapCount;
	const unsigned char **levels; /* one RGBA32 buffer per mip level, owned by the caller */
	unsigned char *data;          /* the compressed levels, one after another */
	int size;
} Compressor;

static const int modifiers[8][2] = { {2, 8}, {5, 17}, {9, 29}, {13, 42}, {18, 60}, {24, 80}, {33, 106}, {47, 183} };

static int clamp255(int v) { return v < 0 ? 0 : v > 255 ? 255 : v; }

static int levelSize(int width, int height) { return ((width + 3) / 4) * ((height + 3) / 4) * 8; }

static int levelDim(int size, int level) { int d = size >> level; return d < 1 ? 1 : d; }

/* Picks the table and pixel indices for one half of a block, in individual mode: the half's average
   colour quantised to 4 bits a channel. Returns the squared error; writes the base colour and table. */
static long encodeHalf(int px[16][3], const int *members, int base[3], int *table, int indices[16])
{
	int sum[3] = {0, 0, 0}, c, i, t, m;
	long best = -1;
	for (i = 0; i < 8; i++)
		for (c = 0; c < 3; c++)
			sum[c] += px[members[i]][c];
	for (c = 0; c < 3; c++)
		base[c] = (sum[c] / 8 * 15 + 127) / 255;
	for (t = 0; t < 8; t++)
	{
		long err = 0;
		int chosen[8];
		for (i = 0; i < 8; i++)
		{
			long bestPixel = -1;
			for (m = 0; m < 4; m++)
			{
				int delta = (m & 1) ? modifiers[t][1] : modifiers[t][0];
				long e = 0;
				if (m & 2)
					delta = -delta;
				for (c = 0; c < 3; c++)
				{
					int d = clamp255(base[c] * 17 + delta) - px[members[i]][c];
					e += (long)d * d;
				}
				if (bestPixel < 0 || e < bestPixel)
				{
					bestPixel = e;
					chosen[i] = m;
				}
			}
			err += bestPixel;
		}
		if (best < 0 || err < best)
		{
			best = err;
			*table = t;
			for (i = 0; i < 8; i++)
				indices[members[i]] = chosen[i];
		}
	}
	return best;
}

/* px is indexed x * 4 + y, the order of ETC1's pixel index bits. */
static void encodeBlock(int px[16][3], unsigned char *out)
{
	int halves[2][2][8], flip, h, i, x, y;
	int bestFlip = 0, base[2][2][3], table[2][2], indices[2][16];
	long err[2];
	for (x = 0; x < 4; x++)
		for (y = 0; y < 4; y++)
		{
			int j = x * 4 + y;
			halves[0][x >= 2][(x % 2) * 4 + y] = j;
			halves[1][y >= 2][x * 2 + (y % 2)] = j;
		}
	for (flip = 0; flip < 2; flip++)
	{
		err[flip] = 0;
		for (h = 0; h < 2; h++)
			err[flip] += encodeHalf(px, halves[flip][h], base[flip][h], &table[flip][h], indices[flip]);
	}
	bestFlip = err[1] < err[0] ? 1 : 0;
	{
		int (*b)[3] = base[bestFlip];
		unsigned msb = 0, lsb = 0;
		out[0] = (unsigned char)((b[0][0] << 4) | b[1][0]);
		out[1] = (unsigned char)((b[0][1] << 4) | b[1][1]);
		out[2] = (unsigned char)((b[0][2] << 4) | b[1][2]);
		out[3] = (unsigned char)((table[bestFlip][0] << 5) | (table[bestFlip][1] << 2) | bestFlip);
		for (i = 0; i < 16; i++)
		{
			msb |= (unsigned)((indices[bestFlip][i] >> 1) & 1) << i;
			lsb |= (unsigned)(indices[bestFlip][i] & 1) << i;
		}
		out[4] = (unsigned char)(msb >> 8);
		out[5] = (unsigned char)msb;
		out[6] = (unsigned char)(lsb >> 8);
		out[7] = (unsigned char)lsb;
	}
}

static void compress(Compressor *c, int alpha)
{
	int level, offset = 0;
	for (level = 0; level < c->mipmapCount; level++)
	{
		int w = levelDim(c->width, level), h = levelDim(c->height, level), bx, by, x, y, k;
		const unsigned char *src = c->levels[level];
		for (by = 0; by < h; by += 4)
			for (bx = 0; bx < w; bx += 4)
			{
				int px[16][3];
				for (x = 0; x < 4; x++)
					for (y = 0; y < 4; y++)
					{
						/* Edge blocks repeat the last row and column. */
						int sx = bx + x < w ? bx + x : w - 1, sy = by + y < h ? by + y : h - 1;
						const unsigned char *p = src + ((size_t)sy * w + sx) * 4;
						for (k = 0; k < 3; k++)
							px[x * 4 + y][k] = alpha ? p[3] : p[k];
					}
				encodeBlock(px, c->data + offset);
				offset += 8;
			}
	}
}

void InitLibrary_ETC1(void)
{
}

void *GenTextureCompressor(int width, int height, int mipmapCount, const unsigned char **data)
{
	Compressor *c = (Compressor *)calloc(1, sizeof(Compressor));
	int level;
	c->width = width;
	c->height = height;
	c->mipmapCount = mipmapCount;
	c->levels = (const unsigned char **)malloc(sizeof(unsigned char *) * (size_t)mipmapCount);
	memcpy(c->levels, data, sizeof(unsigned char *) * (size_t)mipmapCount);
	for (level = 0; level < mipmapCount; level++)
		c->size += levelSize(levelDim(width, level), levelDim(height, level));
	c->data = (unsigned char *)calloc((size_t)c->size, 1);
	return c;
}

void CompressTexture(void *compressor)
{
	compress((Compressor *)compressor, 0);
}

/* Compresses the alpha channel as a grey ETC1 image, the second surface of a colour/alpha pair. */
void CompressTextureAlpha(void *compressor)
{
	compress((Compressor *)compressor, 1);
}

int GetCompressedDataSize(void *compressor)
{
	return ((Compressor *)compressor)->size;
}

int CopyCompressedData(void *compressor, unsigned char *dest)
{
	Compressor *c = (Compressor *)compressor;
	memcpy(dest, c->data, (size_t)c->size);
	return c->size;
}

int ReleaseCompressor(void *compressor)
{
	Compressor *c = (Compressor *)compressor;
	free(c->data);
	free((void *)c->levels);
	free(c);
	return 0;
}
