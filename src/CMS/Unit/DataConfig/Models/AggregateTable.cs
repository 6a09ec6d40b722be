/*
 * Declares AggregateTable, a model class that has no members.
 */
namespace CMS.Unit.DataConfig.Models;

public class AggregateTable
{
}
