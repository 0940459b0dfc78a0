// Stand-in for the maker's raw-data service API (Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest): files attached to entities.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest {
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;

	/// <summary>Kind of entity a raw-data file is attached to.</summary>
	public enum RawDataEntity {
		Part,
		Characteristic,
		Measurement,
		Value,
		PartRawData = Part,
		CharacteristicRawData = Characteristic,
		MeasurementRawData = Measurement,
		MeasurementValueRawData = Value
	}

	/// <summary>The entity a raw-data file is attached to: its kind and Uuid (for values the pair "measurement|characteristic").</summary>
	public class RawDataTargetEntity : IEquatable<RawDataTargetEntity> {
		public RawDataTargetEntity(RawDataEntity entity, string uuid) {
			Entity = entity;
			Uuid = uuid;
		}

		public RawDataEntity Entity { get; set; }
		public string Uuid { get; set; }

		public static RawDataTargetEntity CreateForPart(Guid uuid) => new RawDataTargetEntity(RawDataEntity.Part, uuid.ToString());
		public static RawDataTargetEntity CreateForMeasurement(Guid uuid) => new RawDataTargetEntity(RawDataEntity.Measurement, uuid.ToString());
		public static RawDataTargetEntity CreateForValue(Guid measurementUuid, Guid characteristicUuid) =>
			new RawDataTargetEntity(RawDataEntity.Value, StringUuidTools.CreateStringUuidPair(measurementUuid, characteristicUuid));

		public bool Equals(RawDataTargetEntity other) => other is not null && Entity == other.Entity && string.Equals(Uuid, other.Uuid, StringComparison.OrdinalIgnoreCase);
		public override bool Equals(object obj) => Equals(obj as RawDataTargetEntity);
		public override int GetHashCode() => ((int)Entity * 397) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Uuid ?? "");
		public override string ToString() => $"{Entity} {Uuid}";
	}

	/// <summary>Description of a raw-data file: target, key (unique per target; -1 = not yet stored), name, type, size and times.</summary>
	public class RawDataInformation {
		public RawDataInformation() { }

		public RawDataInformation(RawDataTargetEntity target, int key) {
			Target = target;
			Key = key;
			KeySpecified = key >= 0;
		}

		public RawDataTargetEntity Target { get; set; }
		public int Key { get; set; } = -1;
		public bool KeySpecified { get; set; }
		public string FileName { get; set; }
		public string MimeType { get; set; }
		public int Size { get; set; }
		public DateTime Created { get; set; }
		public DateTime LastModified { get; set; }

		public override string ToString() => $"{Target}: {Key} {FileName}";
	}

	/// <summary>A raw-data file with its content.</summary>
	public class RawData : RawDataInformation {
		public RawData() { }

		public RawData(RawDataInformation info, byte[] data) : base(info.Target, info.Key) {
			KeySpecified = info.KeySpecified;
			FileName = info.FileName;
			MimeType = info.MimeType;
			Created = info.Created;
			LastModified = info.LastModified;
			Data = data;
			Size = data?.Length ?? 0;
		}

		public byte[] Data { get; set; }
	}
}
