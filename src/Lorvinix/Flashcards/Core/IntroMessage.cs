/*
 * Read-only data for one intro page: a background image key, a title and body text, all fixed in
 * the constructor.
 */
namespace Lorvinix.Flashcards.Core
{
	public sealed class IntroMessage
	{
		public IntroMessage(string backgroundImage, string title, string content)
		{
			BackgroundImage = backgroundImage;
			Title = title;
			Content = content;
		}
	
		public string BackgroundImage { get; private set; }
	
		public string Title { get; private set; }
		
		public string Content { get; private set; }
	}
}
