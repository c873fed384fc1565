/*
 * Shares fonts and fixed layout rectangles through static readonly fields built once on first use;
 * the second rectangle starts at y 215, where the first one (195 plus height 20) ends.
 */
using System.Drawing;

namespace LorvoRa {
	public class SSMCommon {
		public SSMCommon() {}

		//All fonts go here
		public static readonly Font _HomepageFont = new Font("Tahoma", 9.25f, FontStyle.Bold);
	
		public static readonly Font _AboutVersionFont = new Font("Tahoma", 11.0f, FontStyle.Regular);
		public static readonly Font _AboutCopyrightFont = new Font("Tahoma", 7.0f, FontStyle.Regular);

		//All custom rectangles go here
		public static readonly Rectangle _AboutVersionRect = new Rectangle(10, 195, 216, 20);
		public static readonly Rectangle _AboutCopyrightRect = new Rectangle(10, 215, 216, 60); 
	}
}
