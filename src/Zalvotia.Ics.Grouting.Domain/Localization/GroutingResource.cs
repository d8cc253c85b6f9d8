/*
 * An empty class with no members.
 */
namespace Zalvotia.Ics.Grouting.Localization;

public class GroutingResource
{
}
