/*
 * Identifies each tutorial frame, ending with End.
 */
namespace Lorvinix.Flashcards.Core
{
	public enum TutorialFrame
	{
		LeftRight,
		GotMissed,
		Previous,
		Skip,
		Got,
		Pronunciation,
		End
	}
}
