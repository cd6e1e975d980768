/*
 * Lets view models reach the main view model type and start or follow sync.
 */
using System;

namespace Lorvinix.Flashcards.Core
{	
	public interface IFlashcardsApp
	{
		Type MainViewModelType { get; }
		void StartSync();
		
		event EventHandler StackChanged;
		event EventHandler SyncFinished;
		event EventHandler SyncFailed;
	}
}
