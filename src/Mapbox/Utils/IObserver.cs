/*
 * Minimal observer that receives each next value through a single OnNext call.
 */
using System;

namespace Mapbox.Utils
{
	public interface IObserver<T>
	{
		void OnNext(T next);
	}
}
