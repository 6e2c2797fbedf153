/*
 * Feature flag that is the inverse of a single product type: it is disabled when product_type's
 * text equals ValidityConstants.ValidityOne and enabled for any other value. It requests
 * product_type as its only feature item. Each update carrying a value sets the flag and raises
 * _FeatureValueChanged. A null list, a missing result or a null value leaves the flag untouched.
 */
using DeviceSDWL1Device.BL.Mediators;
using System;
using uDPI.ISA100;
using uDPI.Converters;
using uDPI.DataAccess;
using uDPI.DataTypes;
using uDPI.DataTypes.Communication;
using uDPI.DataTypes.Communication.ISA100;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Configuration;
using uDPI.Core;
using uDPI.Common;
using uDPI.Feature;
using uDPI.Formatters;
using uDPI.ISA100.Formatters;
using uDPI.Log;

namespace DeviceSDWL1Device.BL
{
	internal class ProductTypeRIValidity : FeatureBase
	{
		/// <summary>
		/// Starts disabled, so the feature stays off until a product_type value other than
		/// ValidityOne is read.
		/// </summary>
		private bool _IsValidityEnabled = false;

		public ProductTypeRIValidity(string name, string value, IDeviceBase device, ILogger logger)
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
			// A null list returns without logging and without raising a change.
			if (readResults == null)
				return;

			ReadResult productType = readResults.Find(R => R.Name.Equals("product_type"));
			if (productType != null && productType.GetValue() != null)
			{
				// The value is compared as a string, so "1" and "01" are different. Both the
				// change to disabled and the change to enabled raise _FeatureValueChanged.
				if (productType.GetValue().ToString() == ValidityConstants.ValidityOne)
				{
					_IsValidityEnabled = false;
					_FeatureValueChanged(_Name);
				}
				else
				{
					_IsValidityEnabled = true;
					_FeatureValueChanged(_Name);
				}
			}
		}

		/// <summary>
		/// The name argument is not consulted; the single stored flag answers for any name.
		/// </summary>
		public override bool IsFeatureEnabled(string name)
		{
			return _IsValidityEnabled;
		}
	}
} //Namespace
