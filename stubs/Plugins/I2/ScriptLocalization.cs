// Stands in for I2 Localization's ScriptLocalization: there is one language, so a term's text is the term itself.
public static class ScriptLocalization
{
	public static string Get(string term) { return term; }
}
