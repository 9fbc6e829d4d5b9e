namespace Core.Primitives;

/// <summary>A version-7 (time-ordered) UUID with value equality; prints as the plain UUID string.</summary>
public readonly record struct Uuid7(Guid Value)
{
    public static Uuid7 New() => new(Guid.CreateVersion7());

    /// <summary>
    /// Wraps the value as given. The version is not checked.
    /// </summary>
    public static Uuid7 From(Guid value) => new(value);

    public override string ToString() => Value.ToString();
}
