/*
 * Collects shared colours and one background bitmap as static readonly fields, so callers share
 * one set of values. A few base shades (a red, a gold and four gray steps) come first. Most
 * role-specific entries for disabled states, headers, group boxes and the homepage zoom control
 * simply alias those shades. All fields are initialized once, in textual order, when the class is
 * first touched; the instance constructor does nothing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace LorvoRa {
	public class SSMColors {
		public SSMColors() {}

		//All colors go here
		public static readonly Color _SmartSensorRed        = Color.FromArgb(152, 50, 34);
		public static readonly Color _ObdelinGold        = Color.FromArgb(234, 171, 0);
		public static readonly Color _Obdelin20Gray      = Color.FromArgb(204, 204, 204);
		public static readonly Color _Obdelin40Gray      = Color.FromArgb(153, 153, 153);
		public static readonly Color _Obdelin60Gray      = Color.FromArgb(102, 102, 102);
		public static readonly Color _Obdelin80Gray      = Color.FromArgb(51, 51, 51);

		//background
		private static Assembly assembly = Assembly.GetExecutingAssembly();
		/// <summary>
		/// This depends on assembly being set on the line above, because static initializers run in
		/// declaration order. The single Bitmap is shared by every reader. If the embedded resource
		/// cannot be loaded, the type initializer throws and no field of the class can be used.
		/// </summary>
		public static readonly Bitmap _background = new Bitmap(assembly.GetManifestResourceStream("LorvoRa.graphics.background.bmp"));

		//Homepage Colors
		public static readonly Color _FormBackground = Color.FromArgb(51, 51, 51);
		public static readonly Color _InnerBevelMedium = Color.FromArgb(192, 192, 192);
		public static readonly Color _InnerBevelDark = Color.FromArgb(128, 128, 128);

		public static readonly Color _ControlBackColor = Color.White;
		public static readonly Color _ControlForeColor = Color.Black;

		public static readonly Color _ControlDisabledBackColor = Color.FromArgb(220,220,220);
		/// <summary>
		/// An alias like this copies the gray's value and works only because that gray is declared
		/// earlier; placed above it, it would copy an empty Color.
		/// </summary>
		public static readonly Color _ControlDisabledForeColor = _Obdelin40Gray;

		public static readonly Color _ControlHeader = _Obdelin20Gray;
		public static readonly Color _ControlHeaderText = Color.Black;
		public static readonly Color _ControlHeaderDisabled = _Obdelin20Gray;
		public static readonly Color _ControlHeaderDisabledText = _Obdelin40Gray;

		public static readonly Color _ButtonBackColor = Color.LightGray;
		public static readonly Color _ButtonForeColor = Color.Black;

		public static readonly Color _DefaultText = Color.Black;
		public static readonly Color _DefaultGroupBox = _Obdelin60Gray;
		public static readonly Color _InactiveGroupBox = _Obdelin20Gray;
		public static readonly Color _ActiveGroupText = Color.White;
		public static readonly Color _InactiveGroupText = Color.FromArgb(192, 192, 192);
		public static readonly Color _DefaultGroupTitleText = Color.Black;

		public static readonly Color _DisabledGroupBox = _Obdelin20Gray;
		public static readonly Color _DisabledGroupBoxText = _Obdelin40Gray;

		public static readonly Color _DisabledBackground = _Obdelin20Gray;
		public static readonly Color _DisabledText = _Obdelin40Gray;

		public static readonly Color _DisabledHeader = _Obdelin40Gray;
		public static readonly Color _DisabledHeaderText = _Obdelin60Gray;

		public static readonly Color _HomepageSelectionHighlight = _ObdelinGold;

		public static readonly Color _HomepageZoomControlFill = _Obdelin40Gray;
		public static readonly Color _HomepageZoomControlBorder = _Obdelin80Gray;
		public static readonly Color _HomepageZoomControlSelectedFill = _ObdelinGold;
		public static readonly Color _HomepageZoomControlSelectedBorder = _Obdelin80Gray;

		public static readonly Color _HomepageDivider = Color.FromArgb(187, 187, 187);
		public static readonly Color _HomepageInactiveJob = _Obdelin60Gray;

		public static readonly Color _HomepageZoomControlUnselectedFill = Color.Black;
		public static readonly Color _HomepageZoomControlUnselectedBorder = _Obdelin20Gray;
	}
}
