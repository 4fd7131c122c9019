/*
 * During model finalizing, each entity type is given a placeholder trigger named after every table
 * it maps to, unless a trigger already maps to that table. The main table is checked against
 * triggers from the whole inheritance hierarchy, while split-table fragments are checked only
 * against the type's own declared triggers.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Enterprise.DB
{
    /// <summary>
    /// Convention that adds a placeholder trigger to every table mapping of an entity type
    /// that does not declare a trigger for that table.
    /// </summary>
    public class BlankTriggerAddingConvention : IModelFinalizingConvention
    {
        public virtual void ProcessModelFinalizing(
            IConventionModelBuilder modelBuilder, IConventionContext<IConventionModelBuilder> context)
        {
            foreach (var entityType in modelBuilder.Metadata.GetEntityTypes())
            {
                // The result is null when the entity type has no table mapping, as with view-only
                // types, so such types skip the main-table step.
                var table = StoreObjectIdentifier.Create(entityType, StoreObjectType.Table);
                // Looking from the root across all derived types means types sharing one table get
                // only one placeholder: whichever type is processed first adds it, and the others
                // then find it in the hierarchy.
                if (table != null
                    && entityType.GetRootType().GetDerivedTypesInclusive()
                        .SelectMany(e => e.GetDeclaredTriggers())
                        .All(t => t.GetDatabaseName(table.Value) == null))
                {
                    // For a table named Orders this adds Orders_Trigger; false marks it as
                    // configured by convention rather than by data annotation.
                    entityType.Builder.HasTrigger(table.Value.Name + "_Trigger", false);
                }

                // Tables a type is split into via mapping fragments are not covered by the
                // main-table check, so each one gets its own placeholder.
                foreach (var fragment in entityType.GetMappingFragments(StoreObjectType.Table))
                {
                    if (entityType.GetDeclaredTriggers().All(t => t.GetDatabaseName(fragment.StoreObject) == null))
                    {
                        entityType.Builder.HasTrigger(fragment.StoreObject.Name + "_Trigger", false);
                    }
                }
            }
        }
    }
}
