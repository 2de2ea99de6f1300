/*
 * Describes a result type by its ID, names, description, categories, dependency IDs, event names,
 * test-parameter constraints and whether it is a point result.
 */
using System;

namespace RALMEFEN.ResultManager
{
    public interface IResultMetadata
    {
        CategoryList Categories { get; }

        ResultIdCollection Dependencies { get; }

        string Description { get; }

        Guid Id { get; }

        string Name { get; }

        string ShortName { get; }

        string[] EventNames { get; }

        ITestParameterConstraints TestConstraints { get; }

        bool IsPointResult { get; }
    }
}
