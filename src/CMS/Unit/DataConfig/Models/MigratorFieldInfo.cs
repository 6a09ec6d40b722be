/*
 * Carries a field's id, name, FieldType and HandleType, where HandleType is the field's time
 * granularity or the way it is grouped or summed.
 */
using CMS.Unit.DataConfig.Models.Enums;

namespace CMS.Unit.DataConfig.Models;

public class MigratorFieldInfo
{
    public string Id { get; set; }
    public string Name { get; set; }
    public FieldType Type { get; set; }
    public HandleType HandleType { get; set; }
}
