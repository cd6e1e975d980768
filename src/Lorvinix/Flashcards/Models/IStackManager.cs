/*
 * Contract for stack storage keyed by string id: listing, loading and deleting stacks, saving card
 * status, and reading, updating or resetting memorization statistics. StackChanged lets callers
 * react to edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Libronix.DigitalLibrary.Documents.MemorizationUtility;

namespace Lorvinix.Flashcards.Models
{
	public interface IStackManager
	{
		event EventHandler<EventArgs> StackChanged;
		
		ReadOnlyCollection<StackInfo> GetStackInfos();
		StackInfo GetStackInfo(string stackId);

		Task<Stack> LoadStackAsync(string stackId, CancellationToken token);
		void DeleteStack(string stackId);
		bool HasSectionsSet(string stackId);
		bool? GetDocumentDeletionStatus(string stackId);
		void SaveStatus(Card card);
		MemorizationStatistics GetMemoryStatistics(string stackId);
		void UpdateStatistics(Card card);
		void ResetMemoryStatistics(string stackId);
	}
}
