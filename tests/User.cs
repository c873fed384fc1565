using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;

namespace QUATEVOTests
{
	/// <summary>
	/// What a user does on the screens: reads and sets their parts, taps and clicks, waits, and
	/// answers the windows a job opens.
	/// </summary>
	internal static class User
	{
		private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		public static object Get(object owner, string field)
		{
			for (Type type = owner.GetType(); ; type = type.BaseType)
				if (type.GetField(field, Any) != null)
					return type.GetField(field, Any).GetValue(owner);
		}

		public static object Call(object owner, string method, params object[] args)
		{
			return owner.GetType().GetMethod(method, Any).Invoke(owner, args);
		}

		public static void Click(object owner, string button)
		{
			typeof(Button).GetMethod("OnClick", Any).Invoke(Get(owner, button), new object[] { EventArgs.Empty });
		}

		public static void Tap(Control control, int x, int y)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			typeof(Control).GetMethod("OnMouseDown", Any).Invoke(control, new object[] { e });
			typeof(Control).GetMethod("OnMouseUp", Any).Invoke(control, new object[] { e });
		}

		/// <summary>
		/// Runs the screens' messages until the condition holds or 40 s pass.
		/// </summary>
		public static bool Until(Func<bool> condition)
		{
			for (DateTime end = DateTime.Now.AddSeconds(40); !condition() && DateTime.Now < end; )
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return condition();
		}

		/// <summary>
		/// Runs the action while the user looks at the screen: each window shown is handed once to
		/// <paramref name="user"/>, also while the action or the user waits in a modal one (on
		/// idle: Mono runs no timer's tick inside its own; and on the timer: Mono raises no idle
		/// in a window shown while Until runs the messages).
		/// </summary>
		public static void Operating(Action<Form> user, Action action)
		{
			HashSet<Form> seen = new HashSet<Form>();
			EventHandler look = delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToArray())
					user(form);
			};
			// Its ticks wake the idle screens.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += look;
			timer.Start();
			Application.Idle += look;
			try
			{
				action();
			}
			finally
			{
				Application.Idle -= look;
				timer.Dispose();
			}
		}

		/// <summary>
		/// Answers a message box, Yes (OK) or No; one without buttons is closed. Gives its text.
		/// </summary>
		public static string Answer(MessageDlg dlg, bool yes)
		{
			string text = string.Join(" ", dlg.Message).Trim();
			Control button = (Control)Get(Get(dlg, "_control"), yes ? "_yesBtn" : "_noBtn");
			if (button.Visible)
				Click(Get(dlg, "_control"), yes ? "_yesBtn" : "_noBtn");
			else
				dlg.Close();
			return text;
		}
	}
}
