/*
 * Three request holders carry no payload, one value or two values. A producer calls Resolve when
 * its work ends. Resolve stores the result and data, sets Resolved, then invokes OnResolved. A
 * consumer can poll Resolved and Result, or subscribe before resolution. Handlers added after
 * Resolve are not called for that resolution.
 */
using System;

namespace WandWars
{
	public class AsyncRequest<T1, T2>
	{
		public Action<AsyncRequest.ResultType, T1, T2> OnResolved;

		private AsyncRequest.ResultType result;
		private bool resolved;
		private T1 data1;
		private T2 data2;

		public bool Resolved { get { return resolved; } }
		public AsyncRequest.ResultType Result { get { return result; } }
		public T1 Data1 { get { return data1; } }
		public T2 Data2 { get { return data2; } }

		public void Resolve(AsyncRequest.ResultType resultType, T1 resultData1, T2 resultData2)
		{
			data1 = resultData1;
			data2 = resultData2;
			// Data and result are stored before the callback fires, so a handler that reads the
			// properties sees the new values. Calling Resolve again overwrites them and fires the
			// callback again.
			result = resultType;
			resolved = true;

			if (OnResolved != null)
				OnResolved(result, data1, data2);
		}
	}

	public class AsyncRequest<T>
	{
		public Action<AsyncRequest.ResultType, T> OnResolved;

		private AsyncRequest.ResultType result;
		private bool resolved;
		private T data;

		public bool Resolved { get { return resolved; } }
		public AsyncRequest.ResultType Result { get { return result; } }
		public T Data { get { return data; } }

		public void Resolve(AsyncRequest.ResultType resultType, T resultData)
		{
			data = resultData;
			result = resultType;
			resolved = true;

			if (OnResolved != null)
				OnResolved(result, data);
		}
	}

	public class AsyncRequest
	{
		public enum ResultType
		{
			/// <summary>
			/// Failure is the enum's first member, so an unresolved request reports Result as
			/// Failure.
			/// </summary>
			Failure,
			Success
		};

		public Action<ResultType> OnResolved;

		private ResultType result;
		private bool resolved;

		public bool Resolved { get { return resolved; } }
		public ResultType Result { get { return result; } }

		public void Resolve(ResultType resultType)
		{
			result = resultType;
			resolved = true;

			if (OnResolved != null)
				OnResolved(result);
		}
	}
}
