/*
 * Wraps edits made in a property pane in the session's command handling. Before a change whose
 * edited instances are based on native elements, it restarts the current command under a localized
 * name and sets an undo mark. After the change, it processes dependencies, clears that name and
 * restarts the command. A change that is not element-based passes through untouched.
 */
using System.Collections.Generic;
using Bentley.ECObjects.UI;
using Bentley.ECObjects.Instance;
using Bentley.Internal.MicroStation;
using Bentley.Internal.MicroStation.Elements;
namespace Bentley.ElementInfo
	{
	public class PropertyPane : ECPropertyPane
		{
		public PropertyPane(ECFilterList filterList, ECMenuProviderList menuProviderList, string requestor, 
			bool showNullProperties, bool handleArrayCountChanges, 
			bool handleRefreshReloadChanges, string stateFileName, int refreshTimeout)
			: base(null, filterList, menuProviderList, requestor, showNullProperties, 
				handleArrayCountChanges, handleRefreshReloadChanges, stateFileName, refreshTimeout)
			{
			}

		private bool HasElements(ECMultiInstanceChangeEventArgs args)
			{
			// determine if the change event contains an ECInstance based on a native DgnElement
			ECEnumerablePropertyDescriptor enumerableDescriptor = args.ChangePropDescr;
			if (null == enumerableDescriptor)
				return false;

			System.Collections.IEnumerator enumerator = enumerableDescriptor.GetEnumerator();
			// Only the first value is inspected, and its instance decides for the whole
			// multi-instance change.
			enumerator.MoveNext();

			IECPropertyValue propertyValue = enumerator.Current as IECPropertyValue;
			if (null != propertyValue)
				{
				IECInstance ecInstance = propertyValue.Instance;
				// An instance counts as element-based only when its ReferenceObject is an Element.
				if (null != ecInstance && null != (ecInstance.ReferenceObject as Element))
					return true;
				}

			return false;
			}

		public override void BeforePropertyChangeEventHandler(object sender, ECMultiInstanceChangeEventArgs args)
			{
			if (HasElements(args))
				{
				string commandName = ElementInfo.Get().GetLocalizedString("STRING_ElementPropertyChange");
				// Restart, name, then mark, so the edit begins a fresh named command with its own
				// undo mark.
				Session.Instance.RestartCurrentCommand();
				Session.Instance.SetCurrentCommandName(commandName);
				Session.Instance.SetUndoMark();
				}
			}

		public override void AfterPropertyChangeEventHandler(object sender, ECMultiInstanceChangeEventArgs args)
			{
			if (HasElements(args))
				{
				// Dependencies are processed before the name is cleared and the command restarted,
				// which closes the step opened in BeforePropertyChangeEventHandler.
				Session.Instance.ProcessDependencies();
				Session.Instance.SetCurrentCommandName(null);
				Session.Instance.RestartCurrentCommand();
				}
			}
		}
	}
