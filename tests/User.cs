using System;
using System.Collections.Generic;
using System.Drawing;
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

		private static FieldInfo Field(object owner, string field)
		{
			for (Type type = owner.GetType(); ; type = type.BaseType)
				if (type.GetField(field, Any) != null)
					return type.GetField(field, Any);
		}

		public static object Get(object owner, string field)
		{
			return Field(owner, field).GetValue(owner);
		}

		public static void Set(object owner, string field, object value)
		{
			Field(owner, field).SetValue(owner, value);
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
		/// A tap in the middle of a rectangle given in the screen's layout (before zoom).
		/// </summary>
		public static void Tap(Control control, Rectangle layout)
		{
			Rectangle r = BaseGlobals.MultiAdjust(layout);
			Tap(control, r.X + r.Width / 2, r.Y + r.Height / 2);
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

		/// <summary>
		/// Runs the action, answering each message box it shows, Yes (OK) or No, and handing each
		/// other window to <paramref name="others"/>; gives the boxes' texts, in <paramref name="said"/>
		/// when given (so that the action can wait for them).
		/// </summary>
		public static List<string> Answering(bool yes, Action action, Action<Form> others = null, List<string> said = null)
		{
			said = said ?? new List<string>();
			Operating(delegate (Form f)
			{
				if (f is MessageDlg)
					said.Add(Answer((MessageDlg)f, yes));
				else if (others != null)
					others(f);
			}, action);
			return said;
		}
	}
}
