/*
 * Estimates a string's rendered width by summing each character's glyph advance width, scaled by
 * font size, for a typeface built from the given family, style, weight and stretch.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TreehouseLibrary
{
	internal class TextUtils
	{
		public static double TextWidth(string text, FontFamily family, FontStyle style, FontWeight weight, FontStretch stretch, double fontSize)
		{
			var glyphTypeface = new Typeface(family, style, weight, stretch);
			GlyphTypeface glyphTf;
			if (!glyphTypeface.TryGetGlyphTypeface(out glyphTf))
			{
				throw new InvalidOperationException(Application.Current.FindResource("Appropriate font not found.").ToString());
			}
			double runWidth = 0;
			for (var n = 0; n < text.Length; n++)
			{
				ushort glyphIdx;
				// Characters with no glyph add nothing. Advance widths are in em units, so an
				// advance of 0.5 at size 12 adds 6.
				if (glyphTf.CharacterToGlyphMap.TryGetValue(text[n], out glyphIdx))
				{
					runWidth += glyphTf.AdvanceWidths[glyphIdx] * fontSize;
				}
			}
			return runWidth;
		}
	}
}
