/// <summary>
/// A mutable pair; the game reads and sets First and Second.
/// </summary>
public class Tuple<T1, T2>
{
	public T1 First { get; set; }
	public T2 Second { get; set; }

	public Tuple(T1 first, T2 second)
	{
		First = first;
		Second = second;
	}
}

public class Tuple<T1, T2, T3> : Tuple<T1, T2>
{
	public T3 Third { get; set; }

	public Tuple(T1 first, T2 second, T3 third) : base(first, second)
	{
		Third = third;
	}
}
