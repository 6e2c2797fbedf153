/*
 * Feature flag driven by product_type: it is enabled only when that value's text equals
 * ValidityConstants.ValidityTwo. It asks for product_type as its only feature item. Each update
 * with a value raises _FeatureValueChanged, while a null list or missing value keeps the current
 * flag. IsFeatureEnabled returns the flag whatever name it is given.
 */
using DeviceSDWL1Device.BL.Mediators;
using System;
using uDPI.DataTypes;
using uDPI.Feature;
using uDPI.Device;
using uDPI.Log;

namespace DeviceSDWL1Device.BL
{
	internal class ProductTypeECValidity : FeatureBase
	{
		/// <summary>
		/// Starts enabled, so the feature counts as on until the first product_type value is read.
		/// </summary>
		private bool _IsValidityEnabled = true;

		public ProductTypeECValidity(string name, string value, IDeviceBase device, ILogger logger)
			: base(name, device, logger)
		{
		}

		public override DpiList<ReadSpecifier> GetFeatureItems()
		{
			DpiList<ReadSpecifier> readList = new DpiList<ReadSpecifier>();
			readList.Add(new ReadSpecifier("product_type"));
			return readList;
		}

		public override void UpdateFeatureValues(DpiList<ReadResult> readResults)
		{
			if (readResults == null)
				return;

			ReadResult productType = readResults.Find(R => R.Name.Equals("product_type"));
			if (productType != null && productType.GetValue() != null)
			{
				if (productType.GetValue().ToString() == ValidityConstants.ValidityTwo)
				{
					_IsValidityEnabled = true;
				}
				else
				{
					_IsValidityEnabled = false;
				}
				// Raised on every update that has a value, even when the flag did not change.
				_FeatureValueChanged(_Name);
			}
		}

		public override bool IsFeatureEnabled(string name)
		{
			return _IsValidityEnabled;
		}
	}
}
