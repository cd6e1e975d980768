/*
 * Distinguishes a tutorial stack from a normal study stack.
 */
namespace Lorvinix.Flashcards.Core
{
	public enum StackKind
	{
		Tutorial,
		Normal
	}
}
