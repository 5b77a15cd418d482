/*
 * Kind of document line: egg input or component material.
 */
namespace Shared.Data.Enums;

public enum DocumentLineType
{
    EggInput,
    Component
}
