/// <summary>
/// The element type of a stream that carries no value: only null is sent.
/// </summary>
public sealed class Null
{
}
