/*
 * Four column modes; Default is value zero, so an unset field of this type reads as Default.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
   public enum CatalogColumnMode
   {
      Default,
      Legacy,
      Index,
      Attribute
   }
}
