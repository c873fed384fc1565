using System.Drawing;

namespace LorvoRa
{
	/// <summary>
	/// What the homepage reads from its content: colours, title, the job rows, and starting and quitting a job.
	/// </summary>
	public interface ContentInterface
	{
		Image BackgroundImage { get; }
		string Title { get; set; }
		Color BackColor { get; }
		Color TextColor { get; set; }
		Color LinkColor { get; set; }
		Color DividerColor { get; set; }
		string[] JobStrings { get; }
		Icon[] JobIcons { get; }
		Icon[] JobIconsDisabled { get; }
		BaseJob[] Jobs { get; }
		int StartJob(int job, Point pos);
		void QuitJob(int job);
		void UpdateContent();
	}
}
