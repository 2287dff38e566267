/// <summary>
/// Declares Demo, whose Run method is empty and does nothing when called.
/// </summary>
public class Demo
{
	public void Run()
	{
	}
}
