/*
 * Read-only bundle of a request code, an Android Result and an Intent, handed to
 * IAdManager.ContextCallback; the fields are set once in the constructor.
 */
using Android.App;
using Android.Content;

namespace AdManagement
{
	public class ContextCallBackData
	{
		int _requestCode;
		Result _resultCode;
		Intent _data;
		
		public ContextCallBackData(int requestCode, Result resultCode, Intent data)
		{
			_requestCode = requestCode;
			_resultCode = resultCode;
			_data = data;
		}
		
		public int RequestCode
		{
			get
			{
				return _requestCode;
			}
		}
		
		public Result ResultCode
		{
			get
			{
				return _resultCode;
			}
		}
		
		public Intent Data
		{
			get
			{
				return _data;
			}
		}
	}
}
