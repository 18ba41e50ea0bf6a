using System;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// Moves between an ETC1 colour surface with an ETC1 alpha surface (the alpha as grey) and one ETC2
	/// RGBA8 surface, block by block. An ETC2 RGBA8 block is an EAC alpha block followed by the colour
	/// block; ETC1 blocks are valid ETC2 colour blocks and are copied as they are.
	/// Pixels of a block are numbered x * 4 + y, the order of the formats' index bits.
	/// </summary>
	public static class ETCTranscoder
	{
		static readonly int[,] Etc1Modifiers = { {2, 8}, {5, 17}, {9, 29}, {13, 42}, {18, 60}, {24, 80}, {33, 106}, {47, 183} };

		static readonly int[,] EacModifiers =
		{
			{-3, -6, -9, -15, 2, 5, 8, 14}, {-3, -7, -10, -13, 2, 6, 9, 12}, {-2, -5, -8, -13, 1, 4, 7, 12},
			{-2, -4, -6, -13, 1, 3, 5, 12}, {-3, -6, -8, -12, 2, 5, 7, 11}, {-3, -7, -9, -11, 2, 6, 8, 10},
			{-4, -7, -8, -11, 3, 6, 7, 10}, {-3, -5, -8, -11, 2, 4, 7, 10}, {-2, -6, -8, -10, 1, 5, 7, 9},
			{-2, -5, -8, -10, 1, 4, 7, 9}, {-2, -4, -8, -10, 1, 3, 7, 9}, {-2, -5, -7, -10, 1, 4, 6, 9},
			{-3, -4, -7, -10, 2, 3, 6, 9}, {-1, -2, -3, -10, 0, 1, 2, 9}, {-4, -6, -8, -9, 3, 5, 7, 8},
			{-3, -5, -7, -9, 2, 4, 6, 8}
		};

		/// <summary>
		/// Combines an ETC1 colour level and the ETC1 alpha level of the same size into ETC2 RGBA8.
		/// </summary>
		public static byte[] TranscodeCombine(byte[] color, byte[] alpha)
		{
			var result = new byte[color.Length * 2];
			var values = new int[16];
			for (int block = 0; block * 8 < color.Length; block++)
			{
				DecodeEtc1Red(alpha, block * 8, values);
				EncodeEac(values, result, block * 16);
				Buffer.BlockCopy(color, block * 8, result, block * 16 + 8, 8);
			}
			return result;
		}

		/// <summary>
		/// Splits an ETC2 RGBA8 level into its ETC1 colour level and an ETC1 alpha level.
		/// </summary>
		public static void TranscodeSplit(byte[] data, out byte[] color, out byte[] alpha)
		{
			color = new byte[data.Length / 2];
			alpha = new byte[data.Length / 2];
			var values = new int[16];
			for (int block = 0; block * 16 < data.Length; block++)
			{
				DecodeEac(data, block * 16, values);
				EncodeEtc1Grey(values, alpha, block * 8);
				Buffer.BlockCopy(data, block * 16 + 8, color, block * 8, 8);
			}
		}

		static int Clamp(int v)
		{
			return v < 0 ? 0 : v > 255 ? 255 : v;
		}

		/// <summary>The red channel of an ETC1 block (individual or differential mode).</summary>
		static void DecodeEtc1Red(byte[] data, int offset, int[] values)
		{
			bool diff = (data[offset + 3] & 2) != 0;
			bool flip = (data[offset + 3] & 1) != 0;
			int base1, base2;
			if (diff)
			{
				int r = data[offset] >> 3;
				int dr = ((data[offset] & 7) ^ 4) - 4;
				base1 = (r << 3) | (r >> 2);
				base2 = ((r + dr) << 3) | ((r + dr) >> 2);
			}
			else
			{
				base1 = (data[offset] >> 4) * 17;
				base2 = (data[offset] & 15) * 17;
			}
			int table1 = data[offset + 3] >> 5, table2 = (data[offset + 3] >> 2) & 7;
			int msb = (data[offset + 4] << 8) | data[offset + 5];
			int lsb = (data[offset + 6] << 8) | data[offset + 7];
			for (int j = 0; j < 16; j++)
			{
				bool second = flip ? (j & 3) >= 2 : j >= 8;
				int table = second ? table2 : table1;
				int modifier = Etc1Modifiers[table, (lsb >> j) & 1];
				values[j] = Clamp((second ? base2 : base1) + (((msb >> j) & 1) != 0 ? -modifier : modifier));
			}
		}

		/// <summary>A grey ETC1 block in individual mode, the halves side by side.</summary>
		static void EncodeEtc1Grey(int[] values, byte[] output, int offset)
		{
			int msb = 0, lsb = 0, tables = 0, bases = 0;
			for (int half = 0; half < 2; half++)
			{
				long best = long.MaxValue;
				int bestBase = 0, bestTable = 0, bestMsb = 0, bestLsb = 0;
				for (int b = 0; b < 16; b++)
				{
					for (int t = 0; t < 8; t++)
					{
						long error = 0;
						int m = 0, l = 0;
						for (int j = half * 8; j < half * 8 + 8; j++)
						{
							int bestIndex = 0, bestPixel = int.MaxValue;
							for (int index = 0; index < 4; index++)
							{
								int modifier = Etc1Modifiers[t, index & 1];
								int d = Clamp(b * 17 + ((index & 2) != 0 ? -modifier : modifier)) - values[j];
								if (d * d < bestPixel)
								{
									bestPixel = d * d;
									bestIndex = index;
								}
							}
							error += bestPixel;
							m |= (bestIndex >> 1) << j;
							l |= (bestIndex & 1) << j;
						}
						if (error < best)
						{
							best = error;
							bestBase = b;
							bestTable = t;
							bestMsb = m;
							bestLsb = l;
						}
					}
				}
				bases |= bestBase << (half == 0 ? 4 : 0);
				tables |= bestTable << (half == 0 ? 5 : 2);
				msb |= bestMsb;
				lsb |= bestLsb;
			}
			output[offset] = output[offset + 1] = output[offset + 2] = (byte)bases;
			output[offset + 3] = (byte)tables;
			output[offset + 4] = (byte)(msb >> 8);
			output[offset + 5] = (byte)msb;
			output[offset + 6] = (byte)(lsb >> 8);
			output[offset + 7] = (byte)lsb;
		}

		static void DecodeEac(byte[] data, int offset, int[] values)
		{
			int baseValue = data[offset];
			int multiplier = data[offset + 1] >> 4, table = data[offset + 1] & 15;
			ulong bits = 0;
			for (int i = 2; i < 8; i++)
				bits = (bits << 8) | data[offset + i];
			for (int j = 0; j < 16; j++)
				values[j] = Clamp(baseValue + EacModifiers[table, (int)(bits >> (45 - 3 * j)) & 7] * multiplier);
		}

		/// <summary>
		/// An EAC block: the base is the middle of the values' range; each table is tried with the
		/// multipliers around the one that spans that range.
		/// </summary>
		static void EncodeEac(int[] values, byte[] output, int offset)
		{
			int min = 255, max = 0;
			foreach (int v in values)
			{
				min = Math.Min(min, v);
				max = Math.Max(max, v);
			}
			int baseValue = (min + max + 1) / 2;
			long best = long.MaxValue;
			int bestTable = 0, bestMultiplier = 1;
			ulong bestBits = 0;
			for (int t = 0; t < 16; t++)
			{
				int span = EacModifiers[t, 7] - EacModifiers[t, 3];
				int around = Math.Max(1, (max - min + span - 1) / span);
				for (int multiplier = Math.Max(1, around - 1); multiplier <= Math.Min(15, around + 1); multiplier++)
				{
					long error = 0;
					ulong bits = 0;
					for (int j = 0; j < 16; j++)
					{
						int bestIndex = 0, bestPixel = int.MaxValue;
						for (int index = 0; index < 8; index++)
						{
							int d = Clamp(baseValue + EacModifiers[t, index] * multiplier) - values[j];
							if (d * d < bestPixel)
							{
								bestPixel = d * d;
								bestIndex = index;
							}
						}
						error += bestPixel;
						bits = (bits << 3) | (uint)bestIndex;
					}
					if (error < best)
					{
						best = error;
						bestTable = t;
						bestMultiplier = multiplier;
						bestBits = bits;
					}
				}
			}
			output[offset] = (byte)baseValue;
			output[offset + 1] = (byte)((bestMultiplier << 4) | bestTable);
			for (int i = 7; i >= 2; i--, bestBits >>= 8)
				output[offset + i] = (byte)bestBits;
		}
	}
}
