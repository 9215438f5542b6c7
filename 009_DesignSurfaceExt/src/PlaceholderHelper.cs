/// <summary>
/// Declares a cursor-based enumeration contract: sequences hand out cursors offering MoveNext,
/// Current and Reset, and typed cursors also return typed elements and are disposable.
/// </summary>
internal interface IUntypedSequence
{
    ICursor GetCursor();
}

internal interface IResourceReleaser
{
    void Dispose();
}

internal interface ICursor
{
    bool MoveNext();
    object Current();
    void Reset();
}

internal interface IElementCursor<T0> : ICursor, IResourceReleaser
{
    new T0 Current();
}

internal interface IElementSequence<T0> : IUntypedSequence
{
    IElementCursor<T0> GetEnumerator();
}
