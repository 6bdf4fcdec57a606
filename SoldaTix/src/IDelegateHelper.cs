/*
 * Declares ways to run delegates. Invoke covers actions of up to three arguments, a two-argument
 * Func whose result it returns, and any Delegate with params arguments. BeginInvoke covers actions
 * of up to four arguments and returns void, so no result comes back.
 */
using System;

namespace SoldaTix
{
	public interface IDelegateHelper
	{
		void Invoke(Action del);

		void Invoke<T>(Action<T> del, T param);

		void Invoke<T1, T2>(Action<T1, T2> del, T1 param1, T2 param2);

		void Invoke<T1, T2, T3>(Action<T1, T2, T3> del, T1 param1, T2 param2, T3 param3);

		TResult Invoke<T1, T2, TResult>(Func<T1, T2, TResult> del, T1 param1, T2 param2);

		void BeginInvoke(Action del);

		void BeginInvoke<T>(Action<T> del, T param);

		void BeginInvoke<T1, T2>(Action<T1, T2> del, T1 param1, T2 param2);

		void BeginInvoke<T1, T2, T3>(Action<T1, T2, T3> del, T1 param1, T2 param2, T3 param3);

		void BeginInvoke<T1, T2, T3, T4>(Action<T1, T2, T3, T4> del, T1 param1, T2 param2, T3 param3, T4 param4);

		void Invoke(Delegate del, params object[] args);
	}
}
