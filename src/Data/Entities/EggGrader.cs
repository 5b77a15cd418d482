/*
 * Egg grader entity; only its Id is used to find its runs.
 */
namespace Shared.Data.Entities;

public class EggGrader : BaseEntity;
