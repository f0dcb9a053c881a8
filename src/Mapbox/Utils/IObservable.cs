/*
 * Minimal observable that adds and removes IObserver<T> subscribers.
 */
using System;

namespace Mapbox.Utils
{
	public interface IObservable<T>
	{
		void Subscribe(IObserver<T> observer);

		void Unsubscribe(IObserver<T> observer);
	}
}
