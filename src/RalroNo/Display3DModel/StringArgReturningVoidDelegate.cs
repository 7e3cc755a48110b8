/// <summary>
/// Delegate type for any method that takes one string and returns nothing.
/// </summary>
internal delegate void StringArgReturningVoidDelegate(string text);
