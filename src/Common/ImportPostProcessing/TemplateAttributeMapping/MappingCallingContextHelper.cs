namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
    using System.Collections.Generic;

    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

    /// <summary>
    /// This helper class provides methods to access the user data field in Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation.CallingContext
    /// semantic safely. Also provides access to known elements.
    /// </summary>
    public static class MappingCallingContextHelper
    {
        /// <summary>
        /// Gets the inspection plan from a given calling context.
        /// </summary>
        /// <param name="context">The calling context.</param>
        /// <returns> The reference to calling context's inspection plan. </returns>
        public static InspectionPlanTreeItem ExtractInspectionPlan(CallingContext context)
        {
            // ReSharper disable PossibleNullReferenceException
            MappingUserDataContainer mappingUserDataContainer = context?.UserData as MappingUserDataContainer;

            // A null context, user data of a different type, or a target of a different type
            // yields null rather than an exception.
            return mappingUserDataContainer?.TargetTreeItem as InspectionPlanTreeItem;
            // ReSharper restore PossibleNullReferenceException
        }
        
        /// <summary>
        /// Gets the measurement from a given calling context.
        /// </summary>
        /// <param name="context">The calling context.</param>
        /// <returns> The reference to calling context's measurement. </returns>
        public static MeasurementTreeItem ExtractMeasurement(CallingContext context)
        {
            // ReSharper disable PossibleNullReferenceException
            MappingUserDataContainer mappingUserDataContainer = context?.UserData as MappingUserDataContainer;

            // This is null whenever the context is targeting an inspection plan item or a value
            // rather than a measurement.
            return mappingUserDataContainer?.TargetTreeItem as MeasurementTreeItem;
            // ReSharper restore PossibleNullReferenceException
        }
        
        /// <summary>
        /// Gets the measurement value from a given calling context.
        /// </summary>
        /// <param name="context">The calling context.</param>
        /// <returns> The reference to calling context's measurement value. </returns>
        public static MeasurementValueBase ExtractMeasurementValue(CallingContext context)
        {
            // ReSharper disable PossibleNullReferenceException
            MappingUserDataContainer mappingUserDataContainer = context?.UserData as MappingUserDataContainer;

            // Null is returned unless the current target is a measurement value.
            return mappingUserDataContainer?.TargetTreeItem as MeasurementValueBase;
            // ReSharper restore PossibleNullReferenceException
        }

        /// <summary>
        /// Gets the discovered locations from a given calling context.
        /// </summary>
        /// <param name="context">The calling context.</param>
        /// <returns> The reference to calling context's reference to discovered locations. </returns>
        public static Dictionary<string, TemplateLocation> ExtractTemplateLocations(CallingContext context)
        {
            // ReSharper disable PossibleNullReferenceException
            MappingUserDataContainer mappingUserDataContainer = context?.UserData as MappingUserDataContainer;

            // Null is returned when the context has no mapping container. Otherwise the
            // container's own dictionary is returned, not a copy.
            return mappingUserDataContainer?.DiscoveredLocations;
            // ReSharper restore PossibleNullReferenceException
        }
    }
}
