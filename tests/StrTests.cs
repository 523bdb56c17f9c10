/*
 * Checks the Chinese text helpers: Big5 and GBK decoding, fixed-length encoding that converts to
 * traditional first, conversion between simplified and traditional, and the input box, which is
 * driven through Dialogs.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace KGEDIT.Tests
{
	public class StrTests
	{
		private static readonly byte[] TraditionalBig5 = { 194, 178, 197, 233, 164, 164, 164, 229 };

		[Fact]
		public void Big5AndGbkBytesDecode()
		{
			Assert.Equal("中文", Str.Big5ToUnicode(new byte[] { 164, 164, 164, 229 }));
			Assert.Equal("中文", Str.GBKToUnicode(new byte[] { 214, 208, 206, 196 }));
		}

		[Fact]
		public void TextIsEncodedAsTraditionalAtAFixedLength()
		{
			// Spaces are dropped before encoding; a length of 10 pads with zero bytes, 3 cuts in
			// the middle of a character, and 0 keeps the whole text.
			Assert.Equal(TraditionalBig5.Concat(new byte[2]), Str.UnicodeToBig5("简体 中文", 10));
			Assert.Equal(TraditionalBig5.Take(3), Str.UnicodeToBig5("简体 中文", 3));
			Assert.Equal(TraditionalBig5, Str.UnicodeToBig5("简体 中文", 0));
			Assert.Equal(new byte[] { 186, 134, 243, 119, 0 }, Str.UnicodeToGBK("简 体", 5));
		}

		[Fact]
		public void SimplifiedAndTraditionalConvertWithSpacesRemoved()
		{
			// Both conversions drop the space between the words.
			Assert.Equal("簡體中文", Str.SimpleToTradition("简体 中文"));
			Assert.Equal("简体中文", Str.TraditionToSimple("簡體 中文"));
			Assert.Equal(4, Str.GetStringLength("简 体"));
		}

		[Fact]
		public void InputBoxGivesTheTypedTextOnOkAndNullOnClose()
		{
			string shown = null;
			Dialogs.Answer(dialog =>
			{
				// The dialog must have exactly one text box, and that box opens with the default
				// text.
				TextBox box = dialog.Controls.OfType<TextBox>().Single();
				shown = box.Text;
				box.Text = "typed";
				dialog.AcceptButton.PerformClick();
			});
			Assert.Equal("typed", Str.InputBox("Title", "Name", "default"));
			Assert.Equal("default", shown);

			Dialogs.Answer(dialog => dialog.Close());
			// Closing the box without OK returns null, not the default.
			Assert.Null(Str.InputBox("Title", "Name", "default"));
		}
	}
}
