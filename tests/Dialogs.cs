using System;
using System.Linq;
using System.Windows.Forms;

namespace KGEDIT.Tests
{
	/// <summary>
	/// Answers the next modal dialog from a timer that runs inside its message loop.
	/// </summary>
	internal static class Dialogs
	{
		public static void Answer(Action<Form> answer)
		{
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (sender, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
				if (dialog != null)
				{
					timer.Dispose();
					answer(dialog);
				}
			};
			timer.Start();
		}
	}
}
