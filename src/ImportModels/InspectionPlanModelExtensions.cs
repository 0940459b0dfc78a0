/*
 * Lazily yields the entities under a part path in an inspection plan model, walking depth-first
 * with an explicit stack; a missing or non-part path yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	public static class InspectionPlanModelExtensions
	{
		public static IEnumerable<IInspectionPlanEntity> FindAllOwnedCharacteristics( this AbstractInspectionPlanModel model, PathInformation parentPath )
		{
			// fetch first node of object tree
			var item = model[parentPath];
			if( item is null )
			{
				yield break;
			}

			if( item.Type != InspectionPlanEntity.Part )
			{
				yield break;
			}

			// Only direct characteristic children seed the stack, so child parts and their
			// subtrees are skipped.
			var items = new Stack<IInspectionPlanEntity>( model.GetChildren( item.Path ).Where( i => i.Type == InspectionPlanEntity.Characteristic ) );

			while( items.Count > 0 )
			{
				item = items.Pop();
				yield return item;

				foreach( var child in model.GetChildren( item.Path ) )
				{
					// Deeper children are pushed without a type check, so everything below a
					// seeded characteristic is yielded.
					items.Push( child );
				}
			}
		}
	}
}
