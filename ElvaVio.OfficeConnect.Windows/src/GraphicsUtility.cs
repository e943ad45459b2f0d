/*
 * Scales toolstrips and bitmaps by the ratio of a Graphics object's DPI to 96 and measures a text
 * line height from a font. GetScaleFactor supplies the factor to both scaling methods, which
 * change nothing when the factor is 1 or less.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Utility methods for graphics code
	/// </summary>
	public static class GraphicsUtility
	{
		/// <summary>
		/// Scales a ToolStrip based on the DPI of the graphics object
		/// </summary>
		public static void ScaleToolStrip(ToolStrip toolStrip, Graphics graphics)
		{
			if (toolStrip == null)
			{
				throw new ArgumentNullException(nameof(toolStrip));
			}

			var scaleFactor = GetScaleFactor(graphics);

			if (scaleFactor > 1)
			{
				// At 144 DPI the factor is 1.5, so a 16x16 image size becomes 24x24 and a
				// 25-pixel-high strip becomes 37, as the casts truncate.
				var width = (int)(toolStrip.ImageScalingSize.Width * scaleFactor);
				var height = (int)(toolStrip.ImageScalingSize.Height * scaleFactor);
				toolStrip.ImageScalingSize = new Size(width, height);
				// AutoSize is turned off before the height is set so the strip keeps the scaled
				// height.
				toolStrip.AutoSize = false;
				toolStrip.Height = (int)(toolStrip.Height * scaleFactor);
			}
		}

		public static Bitmap ScaleBitmap(this Bitmap image)
		{
			if (image == null)
			{
				throw new ArgumentNullException(nameof(image));
			}

			// The factor is read from a Graphics on the image itself, so it follows the bitmap's
			// own resolution.
			using (var graphics = Graphics.FromImage(image))
			{
				var scaleFactor = GetScaleFactor(graphics);

				/* Only scale bitmaps that aren't already sized for the DPI */
				if (scaleFactor <= 1)
				{
					// The input instance is returned here, while the scaled path returns a new
					// bitmap.
					return image;
				}

				var width = (int)(image.Width * scaleFactor);
				var height = (int)(image.Height * scaleFactor);
				var rectangle = new Rectangle(0, 0, width, height);

				return GeneralUtility.SafeDisposableExecute(
					newImage =>
					{
						newImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

						using (var newGraphics = Graphics.FromImage(newImage))
						{
							newGraphics.CompositingMode = CompositingMode.SourceCopy;
							newGraphics.CompositingQuality = CompositingQuality.HighQuality;
							newGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
							newGraphics.SmoothingMode = SmoothingMode.HighQuality;
							newGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

							using (var attributes = new ImageAttributes())
							{
								// Mirrored tiling makes edge samples reuse the image's own pixels
								// rather than blending with empty space outside it.
								attributes.SetWrapMode(WrapMode.TileFlipXY);
								newGraphics.DrawImage(image, rectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
							}
						}
					},
					() => new Bitmap(width, height));
			}
		}

		/// <summary>
		/// Gets the height of the text based on the font
		/// </summary>
		public static int GetTextHeight(Font font, Graphics graphics)
		{
			if (font == null)
			{
				throw new ArgumentNullException(nameof(font));
			}
			if (graphics == null)
			{
				throw new ArgumentNullException(nameof(graphics));
			}

			// A "0" 15.2 pixels high rounds up to 16, times 1.3 gives 20.8, truncated to 20.
			return (int)(Math.Ceiling(graphics.MeasureString("0", font).Height) * 1.3);
		}

		/// <summary>
		/// Gets the scale factor of the graphics
		/// </summary>
		public static float GetScaleFactor(Graphics graphics)
		{
			if (graphics == null)
			{
				throw new ArgumentNullException(nameof(graphics));
			}

			// With DpiX 120 and DpiY 96 the larger value wins, giving 1.25.
			return (float)(Math.Max(graphics.DpiX, graphics.DpiY) / 96d);
		}
	}
}
