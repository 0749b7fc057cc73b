namespace DO.ETL
{
    /// <summary>
    /// The workflow component type that the citation parser worker runs for.
    /// </summary>
    public class CitationParserComponent
    {
    }
}
