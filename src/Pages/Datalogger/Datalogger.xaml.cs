/*
 * Page that lists data-logger recordings kept in the local database and downloads a new one from
 * the connected device over Modbus. On appearing it reads the device's record count and its first
 * record, and enables the download button only when the device holds a recording not already
 * stored. A download reads the file in chunks of up to 15 records of 16 bytes each. It then saves
 * them as one recording in the database and in the list shown by the page. Device reads run on
 * background tasks, and UI changes go back through the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Modbus;
using it.dratefen.calibrator.Models.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace it.dratefen.calibrator.Pages.Datalogger
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Datalogger : ContentPage
	{
		private IBLEDevice ConnectedDevice;
		private Database db;

		private ObservableCollection<DataLoggerRecords> listDLM;
		private ModbusComunication comunication;

		/// <summary>
		/// Number of 16-byte records on the device. CheckRecordToDownload sets it, and
		/// OnDownloadClick uses it to size its requests.
		/// </summary>
		private long dlRecLenght;
		public Datalogger()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor for a live connection. The parameterless one leaves the connection, database
		/// and list unset, so OnAppearing skips the device check.
		/// </summary>
		public Datalogger(ModbusComunication comunication)
		{
			InitializeComponent();
			Title = I18n.get("datalogger");
			ConnectedDevice = comunication.ConnectedDevice;
			this.comunication = comunication;
			db = new Database();
			listDLM = db.DataLoggers;
			list.ItemsSource = listDLM;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (ConnectedDevice != null)
			{
				MyWaiter.Istance.Show(I18n.get("reading"), I18n.get("plsWait"), 10000);
				comunication.OnDeviceDisconnected += IblDevices_DeviceDisconnected;
				CheckRecordToDownload();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			RootPage.Istance.NavigateTo(comunication, "device");
			return true;
		}

		private void IblDevices_DeviceDisconnected(object sender, EventArgs e)
		{
			RootPage.Istance.Disconnect();
		}

		private void CheckRecordToDownload()
		{

			_ = System.Threading.Tasks.Task.Run(async () =>
			{

				bool result = true;
				await System.Threading.Tasks.Task.Delay(1500);
				var rawData = comunication.ReadRawRegister(RegisterMap.DataLoggerRecordLenght.Register, RegisterMap.DataLoggerRecordLenght.Lenght);
				dlRecLenght = ModbusRTU.LongFromBytes(rawData);
				// No records on the device means nothing to download, so the button stays
				// disabled.
				if (dlRecLenght == 0)
				{
					result = false;
				}
				else
				{
					await System.Threading.Tasks.Task.Delay(100);
					// Reads only the first record. Its first 4 bytes are the recording's Id, which
					// is matched against the Ids of stored recordings, so a recording already
					// downloaded leaves the button disabled.
					rawData = comunication.ReadPartOfFile(0, 1);
					if (rawData.Length != 16)
					{
						result = false;
					}
					else
					{
						int timeStamp = BitConverter.ToInt32(rawData, 0);
						bool isPresent = listDLM.Where(l => l.Id == timeStamp).ToArray().Length > 0;
						if (isPresent)
						{
							result = false;
						}
					}
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					MyWaiter.Istance.Hide();
					butDownload.IsEnabled = result;
				});
			});
		}

		private void OnDownloadClick(object sender, EventArgs e)
		{
			butDownload.IsEnabled = false;
			MyWaiter.Istance.Show("Download", "Download in progress...", 10000);
			_ = System.Threading.Tasks.Task.Run(async () =>
			{
				int reqLen = 15;
				// Example: 40 records give 2 full requests plus a remainder of 10, so numReq is 3
				// and the last request asks for 10 records.
				int numReq = (int)(dlRecLenght / reqLen);
				if (dlRecLenght % reqLen > 0)
					numReq++;

				byte[] rawData;
				DataLoggerRecords recs = new DataLoggerRecords { list = new List<DataLoggerRecordModel>() };
				for (int i = 0; i < numReq; i++)
				{
					if (i == numReq - 1 & dlRecLenght % reqLen > 0)
					{
						reqLen = (int)dlRecLenght % reqLen;
					}
					rawData = comunication.ReadPartOfFile(i, reqLen);
					// A failed or short read ends the download unsaved: the user is told and may
					// try again.
					if (rawData.Length != reqLen * 16)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							MyWaiter.Istance.Hide();
							DependencyService.Get<ISToast>().Show(I18n.get("ComunicationErrorTitle") + "\n" + I18n.get("ComunicationError"), TOAST_LENGHT.LONG);
							butDownload.IsEnabled = true;
						});
						return;
					}
					for (int j = 0; j < reqLen; j++)
					{
						if (j == 0 & i == 0)
						{
							// The recording takes its Id from the first 4 bytes of the very first
							// record, the same value CheckRecordToDownload compares. Every record
							// model is built with that Id.
							recs.Id = BitConverter.ToInt32(rawData, 0);
						}
						byte[] rec = new byte[16];
						Array.Copy(rawData, j * 16, rec, 0, rec.Length);
						DataLoggerRecordModel dlrm = new DataLoggerRecordModel(recs.Id, rec);
						recs.list.Add(dlrm);
					}
					await System.Threading.Tasks.Task.Delay(100);
				}
				// Reached only when every chunk arrived whole, so a partial recording is never
				// saved.
				db.Add(recs);
				listDLM.Add(recs);

				Device.BeginInvokeOnMainThread(() =>
				{
					MyWaiter.Istance.Hide();
				});
			});
		}
	}
}
