/*
 * Turns a parsed CSV table into grid rows and columns and lets callers color cells. The
 * constructor builds one row per table row and one column per table column. It then chains every
 * cell to its successor and indexes each cell by its token's file position. Highlight uses that
 * index and chain to mark file ranges. ClearHighlight reverts the tracked cells and reapplies the
 * stored keywords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
  public class CsvTableViewModel : ViewModelBase<CsvTable>
  {
    public CsvTableViewModel( CsvTable model ) : base( model )
    {
      Rows = new List<CsvRowViewModel>();
      Columns = new List<DataGridColumnViewModel>();

      for (int currentRowIndex = 0; currentRowIndex < Model.TableHeight; currentRowIndex++)
      {
        Rows.Add( new CsvRowViewModel( Model.Cells[currentRowIndex], currentRowIndex ) );
      }

      for (int currentColumnIndex = 0; currentColumnIndex < Model.TableWidth; currentColumnIndex++)
      {
        // A for-loop variable is shared across iterations, so a lambda capturing it would see
        // TableWidth. This copy gives each column its own index.
        var currentColumnIndexValue = currentColumnIndex;
        Columns.Add( new TableColumnViewModel( string.Empty,
          GetColumnHeader( currentColumnIndex ),
          TableColumnType.Default,
          TableColumnViewModel.DefaultExtractor,
          row => (row as CsvRowViewModel)?[currentColumnIndexValue],
          cell => (cell as CsvCellViewModel)?.Value,
          CsvCellViewModel.GetStyle ) );
      }

      // Keys are token start positions in the file. Add throws if two cells share a position.
      _FilePositionMap.Clear();
      CsvCellViewModel lastCell = null;
      // Cells are chained in row-major order across row ends, so Highlight can walk a range that
      // spans several rows.
      foreach (var row in Rows)
      {
        foreach (var cell in row.Cells)
        {
          _FilePositionMap.Add( cell.Model.CsvToken.Position, cell );
          if (lastCell != null)
          {
            lastCell.Next = cell;
          }
          lastCell = cell;
        }
      }
    }

    public List<DataGridColumnViewModel> Columns { get; }

    public List<CsvRowViewModel> Rows { get; }

    public void SetKeywords( IEnumerable<FilePositionInfo> keywords )
    {
      _Keywords = keywords.ToList();
      ClearHighlight();
    }

    private List<FilePositionInfo> _Keywords;

    public List<CsvCellViewModel> HighlightedCells { get; } = new List<CsvCellViewModel>( );

    /// <summary>
    /// Only cells in HighlightedCells are reset. Cells colored by HighlightColumn or HighlightRow
    /// are not tracked and keep their type.
    /// </summary>
    public void ClearHighlight( )
    {
      HighlightedCells.ForEach( c => c.CellType = CellType.Default );
      HighlightedCells.Clear();
      Highlight( _Keywords, CellType.Keyword );
    }
    
    private Dictionary<int, CsvCellViewModel> _FilePositionMap = new Dictionary<int, CsvCellViewModel>( );

    private CsvCellViewModel HighlightPosition( int start, CellType type )
    {
      var beginCell = _FilePositionMap.GetValue( start );
      // Every highlight start must match a cell token's position exactly; otherwise this throws.
      if ( beginCell == null )
      {
        throw new Exception( "I hoped this wouldn't occur" );
      }
      beginCell.CellType = type;
      HighlightedCells.Add( beginCell );
      return beginCell;
    }

    public void HighlightColumn( int index, CellType type )
    {
      foreach ( var row in Rows )
      {
        // Rows shorter than the index yield null here and are skipped.
        if (row[index] != null)
        {
          row[ index ].CellType = type;
        }
      }
    }

    public void HighlightRow( int index, CellType type )
    {
      // Indexes past the last row are ignored. Negative indexes are not checked.
      if ( index >= Rows.Count )
      {
        return;
      }
      foreach (var cell in Rows[ index ].Cells)
      {
        cell.CellType = type;
      }
    }

    public void Highlight( List<FilePositionInfo> positions, CellType type )
    {
      if (positions == null)
      {
        return;
      }
      foreach ( var position in positions )
      {
        var start = position.Start;
        var restLength = position.Length;
        // Example with tokens at 0, 5 and 9, start 0, length 7: the cell at 0 is marked and the
        // cell length is 5, leaving 2. The cell at 5 is marked and its length is 4, leaving -2, so
        // the loop stops. Every cell the range touches is marked.
        while ( restLength > 0 )
        {
          var beginCell = HighlightPosition( start, type );
          var next = beginCell.Next;
          if ( next == null )
          {
            break;
          }
          // The length is the gap between token starts, so it includes the separator after the
          // cell.
          var cellLength = next.Model.CsvToken.Position - beginCell.Model.CsvToken.Position;
          start += cellLength;
          restLength -= cellLength;
        }
      }
    }

    private string GetColumnHeader( int columnIndex )
    {
      // Headers come from the first row's cell values. They are null where that cell is missing.
      return Model.Cells[ 0 ][ columnIndex ]?.Value;
    }
  }
}
