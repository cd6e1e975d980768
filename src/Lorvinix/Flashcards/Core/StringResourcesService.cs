/*
 * Builds a StringResources over this assembly's resource manager on first access and returns that
 * same instance afterwards.
 */
using System.Resources;
using Lorvinix.Mobile.ViewModels.Services;
using Lorvinix.Mobile.ViewModels.Util;

namespace Lorvinix.Flashcards.Core
{
	public class StringResourcesService : IStringResourcesService
	{
		private StringResources m_stringResources;
		
		public StringResources StringResources
		{
			get{ return m_stringResources ?? (m_stringResources = new StringResources(new[] { Lorvinix.Flashcards.Properties.Resources.ResourceManager })); }
		}
	}
}
