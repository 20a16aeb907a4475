/// <summary>
/// Marks the methods that a Signal may name.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Method)]
public class SignalAttribute : System.Attribute
{
}
