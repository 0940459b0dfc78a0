/*
 * Builds an in-memory tree of parts, groups and characteristics from parsed fields, along with
 * measurements keyed by index. Each field goes through ApplyWeldetroField to the matching Visit
 * overload, which updates state shared across calls. That state includes the declared
 * characteristic count, the part that new characteristics attach to, the current measurement index
 * and the per-key defaults for positional measurement values. Order of fields matters: a count
 * field bounds later index checks and broadcasts, a part field decides the parent of
 * characteristics created after it, and element definitions must precede the structure definitions
 * that reference them. GetWeldetroTree is called once all fields are applied; it applies position
 * groups and returns the root and measurements.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using Zenlelio.WELVIREL.PiWeb.Common.Collections;
  using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
  using Zenlelio.WELVIREL.PiWeb.Common.Localization;
  using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
  using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
  using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields;

  public class WeldetroTreeBuilder : IWeldetroFieldVisitor
  {
    /// <summary>
    /// Keys that PrepareAttributeValue tries to parse as dates and rewrites in round-trip "o"
    /// format with the invariant culture; a value that fails to parse keeps its original text.
    /// </summary>
    private static readonly HashSet<ushort> _DateTypeAttributeKeys = new HashSet<ushort>
    {
      1343,
      1204,
      1205,
      4,
      2076,
      2411,
      2412,
      2343
    };

    private readonly WeldetroFragment _WeldetroFragment;

    private readonly GeneralTokenProvider _TokenProvider;

    /// <summary>
    /// Starts at 0 and only grows through AdvanceCurrentMeasurement, which increments before
    /// creating, so the first implicitly created measurement has index 1 and a lookup at 0 finds
    /// nothing.
    /// </summary>
    private int _CurrentMeasurementIndex;

    private WeldetroMeasurement _CurrentMeasurement;

    /// <summary>
    /// Null until a CharCountField arrives; while null, index and count checks always pass and
    /// index-0 broadcasts fall back to the characteristics created so far.
    /// </summary>
    private int? _CharacteristicCount;

    /// <summary>
    /// Starts as the root, so characteristics created before any valid part data hang directly
    /// under the root.
    /// </summary>
    private WeldetroTreeNode _CurrentPartNode;

    private readonly ImportLog _ImportLog;

    /// <summary>
    /// Positional mapping for ordinary characteristics in a MultiMeasurementDataField: the n-th
    /// value of a characteristic goes to the n-th key unless the "#" jump applies. Inheritable keys
    /// fall back to the last nonempty value seen for that key when the current value is empty.
    /// </summary>
    private readonly MeasurementValueMapping[] _MeasurementValueMappings =
    {
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 1,
        IsInheritable = false
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 2,
        IsInheritable = false
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 4,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 5,
        IsInheritable = false
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 6,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 7,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 8,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 10,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 11,
        IsInheritable = false
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 12,
        IsInheritable = true
      }
    };

    /// <summary>
    /// Used instead of the ordinary mapping for characteristics whose index is in
    /// _AttributiveCharacteristicIndexes; it opens with keys 20 and 21 where the ordinary list has
    /// 1, so it holds 11 entries rather than 10.
    /// </summary>
    private readonly MeasurementValueMapping[] _MeasurementValueMappingsForAttributiveCharacteristics =
    {
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 20,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 21,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 2,
        IsInheritable = false
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 4,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 5,
        IsInheritable = false
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 6,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 7,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 8,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 10,
        IsInheritable = true
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 11,
        IsInheritable = false
      },
      new MeasurementValueMapping
      {
        AttributeTemplateKey = 12,
        IsInheritable = true
      }
    };

    /// <summary>
    /// Each of these three dictionaries maps a node index from the file to its single node;
    /// GetNodeDictionary picks one by element type.
    /// </summary>
    private readonly Dictionary<int, WeldetroTreeNode> _Parts = new Dictionary<int, WeldetroTreeNode>();

    private readonly Dictionary<int, WeldetroTreeNode> _Characteristics = new Dictionary<int, WeldetroTreeNode>();

    private readonly Dictionary<int, WeldetroTreeNode> _Groups = new Dictionary<int, WeldetroTreeNode>();

    /// <summary>
    /// Element index to node, filled by ElementDefinitionField; when an index is reassigned, the
    /// node that held it has its element index reset to 0.
    /// </summary>
    private readonly Dictionary<int, WeldetroTreeNode> _Elements = new Dictionary<int, WeldetroTreeNode>();

    /// <summary>
    /// Position group id to the characteristic that carried key 2030 with that id; a later
    /// statement with the same id replaces the earlier owner.
    /// </summary>
    private readonly Dictionary<int, WeldetroTreeNode> _PositionGroups = new Dictionary<int, WeldetroTreeNode>();

    /// <summary>
    /// Position group id to the characteristics that carried key 2031 with that id; consumed only
    /// by ApplyPositionGroups.
    /// </summary>
    private readonly MultiDictionary<int, WeldetroTreeNode> _PositionGroupChildren = new MultiDictionary<int, WeldetroTreeNode>();

    private readonly Dictionary<int, WeldetroMeasurement> _Measurements = new Dictionary<int, WeldetroMeasurement>();

    /// <summary>
    /// Last nonempty value per inheritable key, shared across all characteristics and all
    /// measurements. For example, if characteristic 1 supplies key 4 and characteristic 2 leaves it
    /// empty, characteristic 2 receives characteristic 1's value.
    /// </summary>
    private readonly Dictionary<int, GeneralToken<string>> _MeasurementValueDefaults = new Dictionary<int, GeneralToken<string>>();

    /// <summary>
    /// Kept apart from the ordinary defaults so the two mappings never feed each other inherited
    /// values.
    /// </summary>
    private readonly Dictionary<int, GeneralToken<string>> _MeasurementValueDefaultsForAttributiveCharacteristics = new Dictionary<int, GeneralToken<string>>();

    /// <summary>
    /// Synthetic root with index 0 and line -1; it is never stored in _Parts, and new parts and
    /// groups are attached to it.
    /// </summary>
    private readonly WeldetroTreeNode _RootNode = new WeldetroTreeNode(WeldetroElementType.Part, 0, -1);

    /// <summary>
    /// Indexes whose measurement values use the attributive mapping; driven by key 2004, where a
    /// numeric value of 1 adds an index.
    /// </summary>
    private readonly HashSet<int> _AttributiveCharacteristicIndexes = new HashSet<int>();

    public WeldetroTreeBuilder(WeldetroFragment weldetroFragment, GeneralTokenProvider tokenProvider, ImportLog importLog = null)
    {
      if (weldetroFragment == null)
      {
        throw new ArgumentNullException("weldetroFragment");
      }

      if (tokenProvider == null)
      {
        throw new ArgumentNullException("tokenProvider");
      }

      _WeldetroFragment = weldetroFragment;
      _TokenProvider = tokenProvider;
      // Without a supplied log, messages still go somewhere, into a private log of type Weldetro.
      _ImportLog = importLog ?? new ImportLog(ImportLogType.Weldetro, string.Empty);

      // Key 1002 is the default part naming key returned by GetNamingKey, so the root is displayed
      // as "Root".
      _RootNode.SetAttribute(1002, tokenProvider.Create("Root"));
      _CurrentPartNode = _RootNode;
    }

    /// <summary>
    /// Double dispatch: the field picks the Visit overload, so each call mutates this builder's
    /// state in the order fields are applied.
    /// </summary>
    public void ApplyWeldetroField(IWeldetroField weldetroField)
    {
      weldetroField.Accept(this);
    }

    /// <summary>
    /// Position groups are resolved here, after all fields, so 2030 and 2031 statements may appear
    /// in any order relative to each other.
    /// </summary>
    public WeldetroImage GetWeldetroTree()
    {
      if (_WeldetroFragment.EvaluatePositionGroups)
      {
        ApplyPositionGroups();
      }

      return new WeldetroImage(_RootNode, _Measurements.Values);
    }

    #region Implementation of IWeldetroFieldVisitor

    public void Visit(CharCountField field)
    {
      // Overwrites any earlier count; only fields applied afterwards are checked against the new
      // value.
      _CharacteristicCount = (int)field.CharacteristicsCount.Value;
    }

    public void Visit(PartDataField field)
    {
      // A part statement without an index addresses part 1.
      var partIndex = field.PartIndex ?? _TokenProvider.Create(1);

      if (partIndex.Value == 0)
      {
        // A zero index is logged and the field is dropped without changing the current part; log
        // lines are reported one-based.
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<WeldetroTreeBuilder>("ZeroPartDataIndexError"), partIndex.Line + 1);
        return;
      }

      // The part becomes current before the empty-value check, so even an ignored empty statement
      // redirects where later new characteristics are attached.
      _CurrentPartNode = GetOrCreatePart((int)partIndex.Value, partIndex.Line);

      if (_WeldetroFragment.IgnoreEmptyAttributeStatements && string.IsNullOrEmpty(field.AttributeValue.Value))
      {
        return;
      }

      var value = PrepareAttributeValue(field.AttributeKey.Value, field.AttributeValue);

      _CurrentPartNode.SetAttribute(field.AttributeKey.Value, value);
    }

    public void Visit(CharacteristicDataField field)
    {
      IList<WeldetroTreeNode> characteristics;
      // Index 0 broadcasts the attribute to every characteristic; see FindAllCharacteristics for
      // how the set depends on the declared count.
      if (field.CharacteristicIndex.Value == 0)
      {
        characteristics = FindAllCharacteristics(field.AttributeKey.Line);
      }
      else
      {
        if (!CheckCharacteristicIndex(field.CharacteristicIndex.Value, field.AttributeKey.Line))
        {
          return;
        }

        // Nodes are created before the empty-value check, so an ignored empty statement still
        // creates the characteristic.
        characteristics = new List<WeldetroTreeNode> { GetOrCreateCharacteristic(field.CharacteristicIndex.Value, field.AttributeKey.Line) };
      }

      if (_WeldetroFragment.IgnoreEmptyAttributeStatements && string.IsNullOrEmpty(field.AttributeValue.Value))
      {
        return;
      }

      var value = PrepareAttributeValue(field.AttributeKey.Value, field.AttributeValue);

      // All targeted characteristics share the same prepared value token.
      foreach (var characteristic in characteristics)
      {
        characteristic.SetAttribute(field.AttributeKey.Value, value);
      }

      if (_WeldetroFragment.SupportAttributiveMeasurementValues)
      {
        // Runs for every key but acts only on key 2004, after the attribute has already been
        // stored.
        UpdateAttributiveCharacteristicIndexes(field);
      }

      if (_WeldetroFragment.EvaluatePositionGroups)
      {
        int positionalGroupId;
        // Only positive integer ids count. With a broadcast, the highest-indexed characteristic
        // becomes the group owner, since it is last in the list.
        if (field.AttributeKey.Value == 2030 && int.TryParse(field.AttributeValue.Value, out positionalGroupId) && positionalGroupId > 0)
        {
          var lastCharacteristic = characteristics.LastOrDefault();
          if (lastCharacteristic != null)
          {
            _PositionGroups[positionalGroupId] = lastCharacteristic;
          }
        }

        if (field.AttributeKey.Value == 2031 && int.TryParse(field.AttributeValue.Value, out positionalGroupId) && positionalGroupId > 0)
        {
          foreach (var characteristic in characteristics)
          {
            // Every targeted characteristic is registered, so a broadcast places all
            // characteristics into the group, the owner included; ApplyPositionGroups skips moving
            // the owner under itself.
            _PositionGroupChildren.Add(positionalGroupId, characteristic);
          }
        }
      }
    }

    /// <summary>
    /// Values are positional: value i goes to characteristic i + 1. With a declared count of 5 and
    /// 7 values, a warning is logged and only the first 5 are used.
    /// </summary>
    public void Visit(MultiCharacteristicDataField field)
    {
      var characteristicCount = field.AttributeValues.Count;
      if (_CharacteristicCount != null && characteristicCount > _CharacteristicCount.Value)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTreeBuilder>("MultiCharacteristicToManyWarning", characteristicCount, _CharacteristicCount.Value), field.AttributeKey.Line + 1);
        characteristicCount = _CharacteristicCount.Value;
      }

      for (var index = 0; index < characteristicCount; index++)
      {
        if (string.IsNullOrEmpty(field.AttributeValues[index].Value))
        {
          // An empty position neither creates a node nor touches the attributive set.
          continue;
        }

        if (_WeldetroFragment.SupportAttributiveMeasurementValues)
        {
          ushort resultValue;
          if (field.AttributeKey.Value == 2004 && ushort.TryParse(field.AttributeValues[index].Value, out resultValue) && resultValue == 1)
          {
            // Only a value of 1 adds the index here; unlike
            // UpdateAttributiveCharacteristicIndexes, other values do not remove it.
            _AttributiveCharacteristicIndexes.Add(index + 1);
          }
        }

        var characteristic = GetOrCreateCharacteristic(index + 1, field.AttributeKey.Line);

        var value = PrepareAttributeValue(field.AttributeKey.Value, field.AttributeValues[index]);

        characteristic.SetAttribute(field.AttributeKey.Value, value);
      }
    }

    /// <summary>
    /// Catalogue definitions are accepted but contribute nothing to the tree.
    /// </summary>
    public void Visit(CatalogueDefinitionField field)
    {
    }

    public void Visit(ElementDefinitionField field)
    {
      if (!_WeldetroFragment.EvaluateStructureDefinitions)
      {
        return;
      }

      // The source is found or created by its type; GetNodeDictionary throws for types other than
      // part, characteristic and group.
      var sourceNode = GetOrCreateNode(field.SourceType, field.SourceIndex.Value, field.SourceIndex.Line);

      // Keeps one node per element index: the previous holder loses its element index, with a
      // warning naming both nodes.
      if (_Elements.TryGetValue(field.ElementIndex.Value, out var existingNodeWithOldElementIndex))
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTreeBuilder>("ElementIndexReplacedWarning", field.ElementIndex.Value, existingNodeWithOldElementIndex.GetNodeType(), existingNodeWithOldElementIndex.GetIndex(), sourceNode.GetNodeType(), sourceNode.GetIndex()), field.ElementIndex.Line + 1);
        existingNodeWithOldElementIndex.SetElementIndex(0);
      }

      _Elements[field.ElementIndex.Value] = sourceNode;
      sourceNode.SetElementIndex(field.ElementIndex.Value);
    }

    public void Visit(StructureDefinitionField field)
    {
      if (!_WeldetroFragment.EvaluateStructureDefinitions)
      {
        return;
      }

      // The source can be addressed through a registered element index or directly as a part or
      // characteristic index; the latter two are created on demand.
      WeldetroTreeNode sourceNode;
      switch (field.SourceIndexType)
      {
        case WeldetroElementIndexType.Node:
          if (!_Elements.TryGetValue(field.SourceIndex.Value, out sourceNode))
          {
            _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Format<WeldetroTreeBuilder>("ReferenceToNonExistingSourceNodeError", field.SourceIndex.Value), field.SourceIndex.Line + 1);
            return;
          }

          break;
        case WeldetroElementIndexType.Part:
          sourceNode = GetOrCreatePart(field.SourceIndex.Value, field.SourceIndex.Line);
          break;
        case WeldetroElementIndexType.Characteristic:
          if (!CheckCharacteristicIndex(field.SourceIndex.Value, field.SourceIndex.Line))
          {
            return;
          }

          sourceNode = GetOrCreateCharacteristic(field.SourceIndex.Value, field.SourceIndex.Line);
          break;
        default:
          throw new ArgumentException(string.Format("Unknown node index type {0}", field.SourceIndexType));
      }

      // The container must already be registered through an ElementDefinitionField, so element
      // definitions must come first.
      if (!_Elements.TryGetValue(field.ContainerIndex.Value, out var containerNode))
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Format<WeldetroTreeBuilder>("ReferenceToNonExistingTargetNodeError", field.SourceIndex.Value), field.SourceIndex.Line + 1);
        return;
      }

      // A characteristic container may only hold characteristics, so parts and groups are refused
      // here.
      if (containerNode.GetNodeType() == WeldetroElementType.Characteristic)
      {
        if (sourceNode.GetNodeType() == WeldetroElementType.Part || sourceNode.GetNodeType() == WeldetroElementType.Group)
        {
          _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Format<WeldetroTreeBuilder>("CharacteristicPartConflictError", sourceNode.GetNodeType(), sourceNode.GetIndex(), containerNode.GetElementIndex(), containerNode.GetIndex()), field.ContainerIndex.Line + 1);
          return;
        }
      }

      // The move is made first and checked afterwards; if the container turns out to lie inside
      // the source's subtree, the source is moved back to its previous parent. For example, with
      // characteristic C under part A, moving A into C finds A among C's ancestors, so the move is
      // reverted.
      var oldParentNode = sourceNode.GetParent();
      sourceNode.MoveToParent(containerNode);
      if (NodeIsOwnParent(sourceNode, containerNode))
      {
        sourceNode.MoveToParent(oldParentNode);
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTreeBuilder>("CharacteristicParentConflictError", sourceNode.GetNodeType(), sourceNode.GetIndex(), containerNode.GetElementIndex()), field.ContainerIndex.Line + 1);
      }
    }

    public void Visit(GroupDataField field)
    {
      // Group statements are dropped entirely unless group import is enabled; unlike part and
      // characteristic data, empty values are not filtered out.
      if (!_WeldetroFragment.ImportGroups)
      {
        return;
      }

      // As with parts, a missing group index addresses group 1 and zero is rejected.
      var groupIndex = field.GroupIndex ?? _TokenProvider.Create(1);

      if (groupIndex.Value == 0)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<WeldetroTreeBuilder>("ZeroGroupDataIndexError"), groupIndex.Line + 1);
        return;
      }

      var group = GetOrCreateGroup(groupIndex.Value, groupIndex.Line);

      var value = PrepareAttributeValue(field.AttributeKey.Value, field.AttributeValue);

      group.SetAttribute(field.AttributeKey.Value, value);
    }

    public void Visit(MultiCharacteristicCurrentMeasurementDataField field)
    {
      var characteristicCount = field.AttributeValues.Count;

      // Too many values are clamped to the declared count after the warning; missing values beyond
      // the list are never read because the loop runs only to the count.
      if (!CheckCharacteristicCount(characteristicCount, field.AttributeKey.Line))
      {
        characteristicCount = _CharacteristicCount ?? 0;
      }

      WeldetroMeasurement currentMeasurement;
      // Key 1 always opens a new measurement; any other key writes into the current one, creating
      // the first measurement if none exists.
      if (field.AttributeKey.Value == 1)
      {
        currentMeasurement = AdvanceCurrentMeasurement(field.AttributeKey.Line);
      }
      else
      {
        currentMeasurement = FindCurrentMeasurement() ?? AdvanceCurrentMeasurement(field.AttributeKey.Line);
      }

      for (var characteristicIndex = 1; characteristicIndex <= characteristicCount; characteristicIndex++)
      {
        // Nodes are created for every position, even when the value is empty and
        // CreateMeasurementValueAttribute writes nothing.
        var characteristic = GetOrCreateCharacteristic(characteristicIndex, field.AttributeKey.Line);

        CreateMeasurementValueAttribute(currentMeasurement, characteristic, field.AttributeKey.Value, field.AttributeValues[characteristicIndex - 1]);
      }
    }

    public void Visit(CharacteristicCurrentMeasurementDataField field)
    {
      // Key 1 for all characteristics at once is refused, because it cannot decide per
      // characteristic whether to open a new measurement.
      if (field.AttributeKey.Value == 1 && field.CharacteristicIndex.Value == 0)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Get<WeldetroTreeBuilder>("CharacteristicCurrentMeasurementDataFieldIllegalWarning"), field.AttributeKey.Line + 1);
        return;
      }

      // When no measurement exists yet, this creates measurement 1, which has no values and
      // therefore does not trigger the advance below.
      var currentMeasurement = FindCurrentMeasurement() ?? AdvanceCurrentMeasurement(field.AttributeKey.Line);

      // Key 1 opens a new measurement only when the characteristic already holds key 1 in the
      // current one. Statements for characteristics 1, 2 and 3 therefore fill one measurement, and
      // a repeated characteristic 1 starts the next.
      if (field.AttributeKey.Value == 1)
      {
        // Uses the non-creating lookup, so an unknown characteristic never advances the
        // measurement.
        var characteristic = GetCharacteristic(field.CharacteristicIndex.Value);
        if (characteristic != null)
        {
          var characteristicValue = currentMeasurement.GetValue(characteristic);
          var measurementIndexExists = characteristicValue?.GetAttribute(1) != null;
          if (measurementIndexExists)
          {
            currentMeasurement = AdvanceCurrentMeasurement(field.AttributeKey.Line);
          }
        }
      }

      var characteristics = new List<WeldetroTreeNode>();
      if (field.CharacteristicIndex.Value == 0)
      {
        characteristics.AddRange(FindAllCharacteristics(field.AttributeKey.Line));
      }
      else
      {
        if (!CheckCharacteristicIndex(field.CharacteristicIndex.Value, field.CharacteristicIndex.Line))
        {
          return;
        }

        var characteristic = GetOrCreateCharacteristic(field.CharacteristicIndex.Value, field.AttributeKey.Line);
        if (characteristic != null)
        {
          characteristics.Add(characteristic);
        }
      }

      foreach (var characteristic in characteristics)
      {
        CreateMeasurementValueAttribute(currentMeasurement, characteristic, field.AttributeKey.Value, field.AttributeValue);
      }
    }

    public void Visit(CharacteristicMeasurementDataField field)
    {
      // Key 1 is refused here because this field carries its measurement index explicitly.
      if (field.AttributeKey.Value == 1)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Get<WeldetroTreeBuilder>("CharacteristicMeasurementDataFieldIllegalWarning"), field.AttributeKey.Line + 1);
        return;
      }

      var characteristics = new List<WeldetroTreeNode>();

      if (field.MeasurementIndex.Value < 1)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<WeldetroTreeBuilder>("ZeroMeasurementIndexError"), field.AttributeKey.Line + 1);
        return;
      }

      // Does not touch _CurrentMeasurementIndex, so a later AdvanceCurrentMeasurement that reaches
      // this index reuses the measurement created here.
      var measurement = GetOrCreateMeasurement((int)field.MeasurementIndex.Value, field.AttributeKey.Line);

      if (field.CharacteristicIndex.Value == 0)
      {
        characteristics.AddRange(FindAllCharacteristics(field.AttributeKey.Line));
      }
      else
      {
        if (!CheckCharacteristicIndex(field.CharacteristicIndex.Value, field.CharacteristicIndex.Line))
        {
          return;
        }

        characteristics.Add(GetOrCreateCharacteristic(field.CharacteristicIndex.Value, field.AttributeKey.Line));
      }

      foreach (var characteristic in characteristics)
      {
        CreateMeasurementValueAttribute(measurement, characteristic, field.AttributeKey.Value, field.AttributeValue);
      }
    }

    public void Visit(MultiMeasurementDataField field)
    {
      var characteristicCount = field.MeasurementValues.Count;
      if (!CheckCharacteristicCount(field.MeasurementValues.Count, field.Line))
      {
        characteristicCount = _CharacteristicCount ?? 0;
      }

      // Every multi-measurement line opens a fresh measurement, even if all its value lists are
      // empty.
      var measurement = AdvanceCurrentMeasurement(field.Line);

      for (var characteristicIndex = 1; characteristicIndex <= characteristicCount; characteristicIndex++)
      {
        MeasurementValueMapping[] measurementValueMappings;
        Dictionary<int, GeneralToken<string>> measurementValueDefaults;
        if (_WeldetroFragment.SupportAttributiveMeasurementValues && _AttributiveCharacteristicIndexes.Contains(characteristicIndex))
        {
          measurementValueMappings = _MeasurementValueMappingsForAttributiveCharacteristics;
          measurementValueDefaults = _MeasurementValueDefaultsForAttributiveCharacteristics;
        }
        else
        {
          measurementValueMappings = _MeasurementValueMappings;
          measurementValueDefaults = _MeasurementValueDefaults;
        }

        var attributeValues = field.MeasurementValues[characteristicIndex - 1];
        // An empty list creates no node and writes nothing, and no inheritable defaults are
        // applied for it.
        if (attributeValues.Count == 0)
        {
          continue;
        }

        if (attributeValues.Count > 10)
        {
          _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTreeBuilder>("MeasurementValueWithTooManyAttributesWarning", characteristicIndex, measurementValueMappings.Length), field.Line + 1);
        }

        var characteristic = GetOrCreateCharacteristic(characteristicIndex, field.Line);

        // Position of key 6 in the chosen mapping, which is the target of the "#" jump.
        var indexOfAssignedType = Array.FindIndex(measurementValueMappings, map => map.AttributeTemplateKey == 6);
        // Counts loop iterations, one per visited mapping, not only those that found a value.
        // After a jump it lags behind mappingIndex, which reveals values left unread.
        var consumedAttributes = 0;
        for (var mappingIndex = 0; mappingIndex < measurementValueMappings.Length; mappingIndex++)
        {
          GeneralToken<string> attributeValue = null;
          if (consumedAttributes < attributeValues.Count)
          {
            attributeValue = attributeValues[consumedAttributes];
          }

          // Example with the ordinary mapping and values ["12.3", "#7"]: "12.3" goes to key 1,
          // then "#7" at mapping 1 jumps to mapping 4 (key 6). Keys 2, 4 and 5 are skipped without
          // inheriting defaults, and later mappings see no value.
          if (attributeValue != null && mappingIndex < indexOfAssignedType && attributeValue.Value.StartsWith("#"))
          {
            // this value can only be the assigned type and needs to be at the right index in the list
            mappingIndex = indexOfAssignedType;
          }

          var key = measurementValueMappings[mappingIndex].AttributeTemplateKey;
          if (measurementValueMappings[mappingIndex].IsInheritable)
          {
            // An empty or absent value takes the stored default, which may be none (TryGetValue
            // then leaves null). A nonempty value becomes the new default for later
            // characteristics and lines.
            if (string.IsNullOrEmpty(attributeValue?.Value))
            {
              measurementValueDefaults.TryGetValue(key, out attributeValue);
            }
            else
            {
              measurementValueDefaults[key] = attributeValue;
            }
          }

          CreateMeasurementValueAttribute(measurement, characteristic, key, attributeValue);

          consumedAttributes += 1;
        }

        // Only a jump can leave values unread while the list fits the mapping. Example: 8 values
        // with "#" in second position consume 7 values, so the warning reports 10 - 4 - 1 = 5
        // values allowed after the type. Longer lists already warned above.
        if (attributeValues.Count <= measurementValueMappings.Length && consumedAttributes < attributeValues.Count)
        {
          _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTreeBuilder>("MeasurementValueWithTooManyAttributesAfterCharWarning", characteristicIndex, measurementValueMappings.Length - indexOfAssignedType - 1), field.Line + 1);
        }
      }
    }

    /// <summary>
    /// Error fields and ignored fields leave the tree unchanged.
    /// </summary>
    public void Visit(ErrorField field)
    {
    }

    public void Visit(IgnoredField field)
    {
    }

    #endregion
    
    /// <summary>
    /// With a declared count, returns characteristics 1 through that count, creating any that are
    /// missing under the current part. Without one, it logs an error and returns only the existing
    /// characteristics, possibly none, so a broadcast then does nothing.
    /// </summary>
    private IList<WeldetroTreeNode> FindAllCharacteristics(int line)
    {
      var characteristics = new List<WeldetroTreeNode>();
      if (_CharacteristicCount.HasValue)
      {
        for (var characteristicIndex = 1; characteristicIndex <= _CharacteristicCount.Value; characteristicIndex++)
        {
          characteristics.Add(GetOrCreateCharacteristic(characteristicIndex, line));
        }
      }
      else
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<WeldetroTreeBuilder>("NoCharacteristicNumberError"), line + 1);
        characteristics.AddRange(_Characteristics.Values);
      }

      return characteristics;
    }
    
    /// <summary>
    /// Fails only when a count is declared and exceeded; callers then clamp to the declared count.
    /// With no count declared it always passes.
    /// </summary>
    private bool CheckCharacteristicCount(int assumedCharacteristicCount, int lineNumber)
    {
      if (_CharacteristicCount.HasValue && assumedCharacteristicCount > _CharacteristicCount)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTreeBuilder>("MeasurementForTooManyCharacteristicsWarning", assumedCharacteristicCount, _CharacteristicCount), lineNumber + 1);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Checks only the upper bound; index 0 is handled by callers as a broadcast before this is
    /// reached.
    /// </summary>
    private bool CheckCharacteristicIndex(int index, int lineOfOrigin)
    {
      if (_CharacteristicCount.HasValue && index > _CharacteristicCount)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTreeBuilder>("CharacteristicIndexOutOfBoundWarning", index, _CharacteristicCount.Value), lineOfOrigin + 1);
        return false;
      }

      return true;
    }

    private WeldetroMeasurement FindCurrentMeasurement()
    {
      return GetMeasurement(_CurrentMeasurementIndex);
    }

    /// <summary>
    /// Increment comes first, then get-or-create, so an index already created by an explicit
    /// measurement field is reused rather than duplicated.
    /// </summary>
    private WeldetroMeasurement AdvanceCurrentMeasurement(int lineNumber)
    {
      _CurrentMeasurementIndex++;
      _CurrentMeasurement = GetOrCreateMeasurement(_CurrentMeasurementIndex, lineNumber);
      return _CurrentMeasurement;
    }

    private void CreateMeasurementValueAttribute(WeldetroMeasurement measurement, WeldetroTreeNode characteristic, ushort key, GeneralToken<string> value)
    {
      // Null or empty values write nothing, which is how missing positional values and absent
      // inherited defaults end up as no attribute.
      if (string.IsNullOrEmpty(value?.Value))
      {
        return;
      }

      // Preparation happens at write time, so inherited defaults stored raw are normalised each
      // time they are written.
      var finalValue = PrepareAttributeValue(key, value);

      measurement.SetValueAttribute(characteristic, key, finalValue);
    }

    #region Node Stuff

    private WeldetroTreeNode GetCharacteristic(int index)
    {
      return GetNode(WeldetroElementType.Characteristic, index);
    }

    private WeldetroTreeNode GetOrCreateCharacteristic(int index, int lineOfOrigin)
    {
      return GetOrCreateNode(WeldetroElementType.Characteristic, index, lineOfOrigin);
    }

    private WeldetroTreeNode GetOrCreatePart(int index, int lineOfOrigin)
    {
      return GetOrCreateNode(WeldetroElementType.Part, index, lineOfOrigin);
    }

    private WeldetroTreeNode GetOrCreateGroup(int index, int lineOfOrigin)
    {
      return GetOrCreateNode(WeldetroElementType.Group, index, lineOfOrigin);
    }

    private WeldetroMeasurement GetMeasurement(int index)
    {
      return _Measurements.TryGetValue(index, out var node) ? node : null;
    }

    private WeldetroMeasurement GetOrCreateMeasurement(int index, int lineOfOrigin)
    {
      if (_Measurements.TryGetValue(index, out var measurement))
      {
        return measurement;
      }

      var newMeasurement = new WeldetroMeasurement(index, lineOfOrigin);
      _Measurements.Add(index, newMeasurement);
      return newMeasurement;
    }

    /// <summary>
    /// Only part, characteristic and group have node dictionaries; any other type throws, which
    /// also guards ElementDefinitionField sources.
    /// </summary>
    private Dictionary<int, WeldetroTreeNode> GetNodeDictionary(WeldetroElementType type)
    {
      Dictionary<int, WeldetroTreeNode> dictionary;
      switch (type)
      {
        case WeldetroElementType.Part:
          dictionary = _Parts;
          break;
        case WeldetroElementType.Characteristic:
          dictionary = _Characteristics;
          break;
        case WeldetroElementType.Group:
          dictionary = _Groups;
          break;
        default:
          throw new ArgumentException(string.Format("Unknown node type {0}", type));
      }

      return dictionary;
    }

    private WeldetroTreeNode GetNode(WeldetroElementType type, int index)
    {
      return GetNodeDictionary(type).TryGetValue(index, out var node) ? node : null;
    }

    /// <summary>
    /// The parent is fixed at creation time: parts and groups go under the root, characteristics
    /// under whichever part is current. Later structure definitions and position groups may move
    /// them.
    /// </summary>
    private WeldetroTreeNode CreateNode(WeldetroElementType type, int index, int lineOfOrigin)
    {
      var dictionary = GetNodeDictionary(type);

      var node = new WeldetroTreeNode(type, index, lineOfOrigin);
      // Add would throw on a duplicate index; GetOrCreateNode looks up first, so this path only
      // sees new indexes.
      dictionary.Add(index, node);

      switch (type)
      {
        case WeldetroElementType.Part:
          node.SetParent(_RootNode);
          break;
        case WeldetroElementType.Characteristic:
          node.SetParent(_CurrentPartNode);
          break;
        case WeldetroElementType.Group:
          node.SetParent(_RootNode);
          break;
        default:
          throw new ArgumentException(string.Format("Unknown node type {0}", type));
      }

      return node;
    }

    private WeldetroTreeNode GetOrCreateNode(WeldetroElementType type, int index, int lineOfOrigin)
    {
      var node = GetNode(type, index);
      return node ?? CreateNode(type, index, lineOfOrigin);
    }

    #endregion

    /// <summary>
    /// Date keys win over the key 6 rule. Key 4 is a date key and also appears in both measurement
    /// mappings, so that positional value is date-normalised. For key 6, "#7" becomes "7".
    /// </summary>
    private GeneralToken<string> PrepareAttributeValue(ushort key, GeneralToken<string> attributeValue)
    {
      var finalValue = attributeValue;
      if (_DateTypeAttributeKeys.Contains(key))
      {
        if (WeldetroDateTimeParser.TryParse(attributeValue, out var dateTypeAttributeValue))
        {
          finalValue = attributeValue.CreateWithNewValueFrom(dateTypeAttributeValue.ToString("o", CultureInfo.InvariantCulture));
        }
      }
      else if (key == 6 && attributeValue.Value.StartsWith("#"))
      {
        finalValue = attributeValue.CreateWithNewValueFrom(attributeValue.Value.Substring(1));
      }

      return finalValue;
    }

    /// <summary>
    /// For each node type, returns the configured naming key when its option is enabled, and
    /// otherwise the fixed default (1002, 2002 or 5002); any other type throws.
    /// </summary>
    public static ushort GetNamingKey(WeldetroElementType nodeType, WeldetroFragment weldetroFragment)
    {
      switch (nodeType)
      {
        case WeldetroElementType.Part:
          return weldetroFragment.UsePartNameKey ? weldetroFragment.PartNameKey : (ushort)1002;
        case WeldetroElementType.Characteristic:
          return weldetroFragment.UseCharacteristicNameKey ? weldetroFragment.CharacteristicNameKey : (ushort)2002;
        case WeldetroElementType.Group:
          return weldetroFragment.UseGroupNameKey ? weldetroFragment.GroupNameKey : (ushort)5002;
        default:
          throw new InvalidOperationException(string.Format("The node type '{0}' is unknown", nodeType));
      }
    }

    private void UpdateAttributiveCharacteristicIndexes(CharacteristicDataField field)
    {
      ushort resultValue;
      // Non-numeric values are ignored and leave the set unchanged; any numeric value other than 1
      // removes the index.
      if (field.AttributeKey.Value == 2004 && ushort.TryParse(field.AttributeValue.Value, out resultValue))
      {
        if (resultValue == 1)
        {
          // A broadcast expands to indexes 1 through the declared count only when a count is
          // known.
          if (field.CharacteristicIndex.Value == 0 && _CharacteristicCount.HasValue)
          {
            for (var characteristicIndex = 1; characteristicIndex <= _CharacteristicCount.Value; characteristicIndex++)
            {
              _AttributiveCharacteristicIndexes.Add(characteristicIndex);
            }
          }
          else
          {
            _AttributiveCharacteristicIndexes.Add(field.CharacteristicIndex.Value);
          }
        }
        else
        {
          if (field.CharacteristicIndex.Value == 0 && _CharacteristicCount.HasValue)
          {
            for (var characteristicIndex = 1; characteristicIndex <= _CharacteristicCount.Value; characteristicIndex++)
            {
              _AttributiveCharacteristicIndexes.Remove(characteristicIndex);
            }
          }
          else
          {
            _AttributiveCharacteristicIndexes.Remove(field.CharacteristicIndex.Value);
          }
        }
      }
    }

    /// <summary>
    /// Walks upward from parentNode through GetParent until the chain ends at null; returns true
    /// when node is met, meaning node is parentNode itself or one of its ancestors. Recursion depth
    /// equals the depth of the tree.
    /// </summary>
    private bool NodeIsOwnParent(WeldetroTreeNode node, WeldetroTreeNode parentNode)
    {
      if (node == parentNode)
      {
        return true;
      }

      var nextParentNode = parentNode.GetParent();
      if (nextParentNode == null)
      {
        return false;
      }

      return NodeIsOwnParent(node, nextParentNode);
    }

    /// <summary>
    /// Moves each registered child under the characteristic that owns its group id; ids with no
    /// 2030 owner are ignored, and the owner is never moved under itself.
    /// </summary>
    private void ApplyPositionGroups()
    {
      foreach (var positionGroupChild in _PositionGroupChildren)
      {
        var positionGroupId = positionGroupChild.Key;
        var child = positionGroupChild.Value;

        if (_PositionGroups.TryGetValue(positionGroupId, out var positionGroupNode))
        {
          if (child != positionGroupNode)
          {
            child.MoveToParent(positionGroupNode);
          }
        }
      }
    }
  }
}
