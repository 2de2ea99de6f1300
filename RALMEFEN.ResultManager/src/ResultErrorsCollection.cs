/*
 * A thread-safe, unordered bag of ResultError entries; it keeps no insertion order.
 */
using System.Collections.Concurrent;

namespace RALMEFEN.ResultManager;

public class ResultErrorsCollection : ConcurrentBag<ResultError>
{
}
