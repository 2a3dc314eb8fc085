using Zenject;

public class ContourExtractorFactory : PlaceholderFactory<ContourExtractor>
{
}
