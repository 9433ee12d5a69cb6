/*
 * Adds bulk insert and remove to an observable collection. Each call edits the backing list
 * directly, then raises one Count, one indexer and one Reset notification instead of one event per
 * item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DS3Explore.Controls
{
	public class ObservableCollectionAdv<T> : ObservableCollection<T>
	{
		public void InsertRange(int index, IEnumerable<T> collection)
		{
			// Throws if a CollectionChanged handler tries to change the collection while a change
			// is still being reported.
			CheckReentrancy();
			(Items as List<T>).InsertRange(index, collection);
			// A Reset tells listeners to re-read the whole list, so one event covers a range of
			// any length.
			OnReset();
		}

		public void RemoveRange(int index, int count)
		{
			CheckReentrancy();
			(Items as List<T>).RemoveRange(index, count);
			OnReset();
		}

		private void OnReset()
		{
			OnPropertyChanged("Count");
			OnPropertyChanged("Item[]");
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
	}
}
