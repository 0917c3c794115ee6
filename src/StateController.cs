/*
 * Holds the device's checkpoint state and routes login, data loading and code scanning through the
 * storage and PT services. Login is done lazily: GetData and ScanCode each try it only when the
 * service reports it is not logged on, using the stored checkpoint id. SetCheckPoint registers a
 * new checkpoint with a pin, persists it and reloads the data. CheckpointChanged fires only when a
 * fetch returns data.
 */
using Plugin.DeviceInfo;
using PelriRia.Models;
using PelriRia.Setting;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelriRia
{
	public class StateController
	{
		public delegate void CheckpointChangedEvent();
		public event CheckpointChangedEvent CheckpointChanged;

		private StorageService storage;
		/// <summary>
		/// Last result of GetData; null until a fetch succeeds, and reset to null by a failed
		/// fetch.
		/// </summary>
		private CheckpointData checkpoint;
		private PTService service;

		public StateController()
		{
			storage = new StorageService();
			service = new PTService();
		}

		public string CheckpointUid {
			get
			{
				return storage.CheckpointUid;
			}
		}

		public bool HasEventData {
			get
			{
				return checkpoint?.EventData != null;
			}
		}

		public CheckpointData CheckpointData 
		{ 
			get
			{
				return checkpoint;
			}
		}

		public EventData EventData
		{
			get
			{
				return checkpoint?.EventData;
			}
		}

		public bool ExitScan { get; set; }

		/// <summary>
		/// Fails without contacting the service when no checkpoint id has been stored. The OS
		/// string joins platform and version with no separator.
		/// </summary>
		private async Task<bool> TryLogin()
		{
			if (CheckpointUid == null)
				return false;

			LogonData data = new LogonData
			{
				CheckPointUid = CheckpointUid,
				DeviceKey = storage.DeviceIdentifier,
				DeviceOs = CrossDeviceInfo.Current.Platform.ToString() + CrossDeviceInfo.Current.Version,
				DeviceName = CrossDeviceInfo.Current.DeviceName
			};

			return await service.TryLogin(data);
		}

		public async Task<bool> GetData()
		{
			if (!service.LoggedOn )
			{
				if (!await TryLogin())
					return false;
			}
			// The previous checkpoint is overwritten even when the fetch returns null, which makes
			// HasEventData false.
			checkpoint = await service.GetInfo();
			if (checkpoint != null)
				CheckpointChanged?.Invoke();
			return checkpoint != null;
		}

		public async Task<ScanResultMessage> ScanCode(string code, bool isexit = false)
		{
			ScanData data = new ScanData
			{
				deviceId = storage.DeviceIdentifier,
				identification = code,
				isExit = isexit
			};

			if (!service.LoggedOn)
			{
				// A failed login is reported as ServiceError, and validation is not attempted.
				if (!await TryLogin())
					return new ScanResultMessage
					{
						result = EAccessResult.ServiceError
					};
			}
			return await service.ValidateCode(data);
		}

		public async Task<bool> SetCheckPoint(string checkpointGuid, string code)
		{
			LogonData data = new LogonData
			{
				CheckPointUid = checkpointGuid,
				PinCode = code,
				DeviceKey = storage.DeviceIdentifier,
				DeviceOs = CrossDeviceInfo.Current.Platform.ToString() + CrossDeviceInfo.Current.Version,
				DeviceName = CrossDeviceInfo.Current.DeviceName
			};

			// The guid is stored only after the service accepts it. The GetData result is ignored,
			// so true is returned even when the data fetch fails.
			if (await service.SetCheckpoint(data))
			{
				storage.StoreCheckPoint(checkpointGuid);
				await GetData();
				return true;
			}
			return false;
		}
	}
}
