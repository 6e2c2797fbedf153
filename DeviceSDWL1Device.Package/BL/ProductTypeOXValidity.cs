/*
 * Feature flag driven by product_type: enabled only when the value's text equals
 * ValidityConstants.ValidityThree. It requests product_type as its single feature item. Each
 * update carrying a value recomputes the flag and raises _FeatureValueChanged. A null list is
 * logged, and a missing result or value leaves the flag unchanged. IsFeatureEnabled ignores its
 * name argument.
 */
using DeviceSDWL1Device.BL.Mediators;
using System;
using uDPI.DataTypes;
using uDPI.Feature;
using uDPI.Device;
using uDPI.Log;

namespace DeviceSDWL1Device.BL
{
	internal class ProductTypeOXValidity : FeatureBase
	{
		/// <summary>
		/// Starts enabled, so the feature shows as on before any product_type read arrives.
		/// </summary>
		private bool _IsValidityEnabled = true;

		public ProductTypeOXValidity(string name, string value, IDeviceBase device, ILogger logger)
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
			{
				_Log.Error("ProductTypeOXValidity:: UpdateFeatureValues ::readResults is null", LogType.FileOnly);
				return;
			}
			ReadResult productType = readResults.Find(R => R.Name.Equals("product_type"));
			// The comparison is on text, so a value whose ToString differs from the constant, such
			// as extra zeros, disables the feature.
			if (productType != null && productType.GetValue() != null)
			{
				if (productType.GetValue().ToString() == ValidityConstants.ValidityThree)
				{
					_IsValidityEnabled = true;
				}
				else
				{
					_IsValidityEnabled = false;
				}
				// Raised after every update that has a value, whether or not the flag changed.
				_FeatureValueChanged(_Name);
			}
		}

		public override bool IsFeatureEnabled(string name)
		{
			return _IsValidityEnabled;
		}
	}
}
