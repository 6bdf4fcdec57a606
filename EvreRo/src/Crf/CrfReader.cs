namespace EvreRo.Crf
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;

    using FileHelpers;

	// ReSharper disable RedundantStringFormatCall
	public class CrfReader
	{
		#region Constants

		private const int MaximumLegacyCdColorantNameLength = 4;
		private const int MaximumColorantNameLength = 5;

		#endregion

		#region Fields

		private readonly CRFFileHelperEngine _crfEngine;

		private MessageIDType _messageIdType;
		private IConversionLogger _logger;
		private int _totalRecordsDiscarded;

		// LEGACY_COLORDESIGNER_SUPPORT
		private bool _isLegacyCd;
    
		#endregion

		#region Constructors

		/// <summary></summary>
		public CrfReader()
		{
			_crfEngine = new CRFFileHelperEngine();
		}

		#endregion

		#region Properties

		/// <summary></summary>
		private int MaxColorantNameLength
		{
			get
			{
				// LEGACY_COLORDESIGNER_SUPPORT: // Only used if < 1.6.20, ColorDesigner < 10.5)
				if (!_isLegacyCd)
				{
					return MaximumColorantNameLength;
				}
				return MaximumLegacyCdColorantNameLength;
			}
		}

		#endregion
		#region Misc Methods -- PUBLIC"

		public void ReadAllRecords(
			BackgroundWorker progressReporter,
			string crfFileName, 
			SoldaTix.IMelbezaDatabaseConverterData melbezaDatabaseConverterData,
			bool isDistinctCans,
			IConversionLogger logger,
			SoldaTix.Formulation.IFormulaScaler formulaScaler,
			bool enforceFormulaScalingAndRounding,
			bool isLegacyCd, 
			out int discardedRecords)
		{
			var i = 0;
			_isLegacyCd              = isLegacyCd;
			_totalRecordsDiscarded   = 0;
			_messageIdType           = MessageIDType.NotSet;
			_logger                  = logger;
    
			var colorModelCrcCheckDictionary = new Dictionary<string, string>();

			logger.LogInfo(String.Format("Converting CRF file [{0}]", crfFileName));
			var crfRecords = _crfEngine.LoadRecords(crfFileName);
			// Share of the progress bar per record, rounded to six places. For 400 records each
			// record adds 0.25, so record 4 reports 1%. An empty file never enters the loop, so
			// the division by zero length is never used.
			var percentIncrement = Math.Round((100.0 / crfRecords.Length), 6);

			foreach (var crfRecord in crfRecords)
			{
				try
				{
					i++;
					// The cast truncates, so progress only moves when a whole percent is crossed.
					progressReporter.ReportProgress((int) (i * percentIncrement));
					logger.LogInfo(String.Format("Record number being converted is: {0}", i));
					var colorName = crfRecord.ColorName;
					var recordAsString = _crfEngine.GetRecordAsString(crfRecord);
					var formulaNumber  = crfRecord.ColorNumber;

					// Jira-581, Get the option values
					var menuOptions = new List<string>
					                  {
					                  	SoldaTix.Utility.StringUtils.EmptyStringIfNull(crfRecord.Option1),
					                  	SoldaTix.Utility.StringUtils.EmptyStringIfNull(crfRecord.Option2).Trim(),
					                  	SoldaTix.Utility.StringUtils.EmptyStringIfNull(crfRecord.Option3),
					                  	SoldaTix.Utility.StringUtils.EmptyStringIfNull(crfRecord.Option4)
					                  };

					// these will condense the option values by removing
					// invalid ones and translating the ones that are
					// valid, but not valid CoSMOS $menuoption values.
					var option1 = GalsaRio.MelbeZa.MenuOptionUtils.GetOption1(menuOptions);
					// Later options are kept only if some earlier raw option is non-empty. These
					// checks use the raw menuOptions values, not the option1 returned by
					// GetOption1.
					var option2 = SoldaTix.Utility.StringUtils.IsEmpty(menuOptions[0]) ? "" : menuOptions[1];
					var option3 = SoldaTix.Utility.StringUtils.IsEmpty(menuOptions[0]) && SoldaTix.Utility.StringUtils.IsEmpty(menuOptions[1]) ? "" : menuOptions[2];
					var option4 = SoldaTix.Utility.StringUtils.IsEmpty(menuOptions[0]) && SoldaTix.Utility.StringUtils.IsEmpty(menuOptions[1]) && SoldaTix.Utility.StringUtils.IsEmpty(menuOptions[2]) ? "" : menuOptions[3];

					// Jira-581, validate the option values
					if (!ValidateOptions(option1, option2, option3, option4, i, recordAsString))
					{
						continue;
					}

					// Jira-581, option values are valid
					var menuOptCondensedList = GalsaRio.MelbeZa.MenuOptionUtils.GetCondensedOptionListCrf(option1, option2, option3, option4);
					// After condensing, option4 is always null. Options 2 and 3 become null when
					// the condensed list is short, while option1 falls back to an empty string.
					option4 = null;
					// ReSharper disable once AssignNullToNotNullAttribute
					option3 = menuOptCondensedList.Count > 2 ? menuOptCondensedList[2] : null;
					option2 = menuOptCondensedList.Count > 1 ? menuOptCondensedList[1] : null;
					option1 = menuOptCondensedList.Count > 0 ? menuOptCondensedList[0] : "";

					// GetCanSizeIndex already counts its own rejections as discarded before
					// returning -1.
					var canSizeIndex = GetCanSizeIndex(i, recordAsString, logger, crfRecord.CanSizeIndex, melbezaDatabaseConverterData);
					if (canSizeIndex < 0)
					{
						logger.LogError("Can size index was less than 0.  Ignoring this formula", i, recordAsString);
						continue;
					}

					var baseName = crfRecord.BaseName;
					if (!ValidateBaseName(baseName, i, recordAsString, logger))
					{
						continue;
					}


					// Without distinct cans, or without an '=' in the field, the mask is 0.
					var availCanSizeBitMask = GetCanSizeBitMask(crfRecord.AvailableCanBitMask, isDistinctCans);
					var popupMessage = GetPopupMessageId(crfRecord.PopupMessage, melbezaDatabaseConverterData.CustomMessages, i, recordAsString, logger);
					// GetPopupMessageId returns "0" for an empty field, so only a rejected message
					// mode yields null or empty here.
					if (string.IsNullOrEmpty(popupMessage))
					{
						logger.LogError("Popup MessageId missing.  Ignoring this formula", i, recordAsString);
						_totalRecordsDiscarded++;
						continue;
					}

					// Jira-397 -- Verify pigment quantities
					if (!ArePigmentQuantitiesValid(crfRecord))
					{
						logger.LogError("The pigment quantities for this formula are invalid.  Ignoring this formula", i, recordAsString);
						_totalRecordsDiscarded++;
						continue;
					}


					// Jira-397, Load Pigment Quantities.  This code was changed
					// to iterate through the list of can sizes until it found
					// a can size that doesn't have any fractional pigments (e.g. -5.5)
					// in the first position (i.e., the formula will works for the
					// lower-most can size specified in the formula.
					var pigmentQuantityList = new List<SoldaTix.IPigmentQuantity>();

					// Amounts are loaded from this index upward. The index of the first can size
					// whose amounts all come out valid replaces the native index. If every can size
					// fails with an invalid quantity, -1 comes back. Otherwise, if no can size
					// qualifies, the native index comes back and the list holds the last attempt.
					canSizeIndex = GetFirstValidPigmentQuantities(melbezaDatabaseConverterData, i, pigmentQuantityList, recordAsString, crfRecord, canSizeIndex);
					if( canSizeIndex == -1 )
					{
						logger.LogError("The pigment quantities for this formula are invalid.  Ignoring this formula", i, recordAsString);
						_totalRecordsDiscarded++;
						continue;
					}

					// Jira-549, Try to find the volume for the can
					// index specified in the formula.
					var volume = GetVolumeForCanSizeIndex(melbezaDatabaseConverterData.CanNameVolumeList, canSizeIndex);
					// A volume of zero or less marks a can size that is not configured.
					if (volume <= 0)
					{
						logger.LogError(String.Format("The native can size [{0}] for this formula is not a known can size.  Ignoring this formula", canSizeIndex), i, recordAsString);
						_totalRecordsDiscarded++;
						continue;
					}

					// Jira-549, Check to see if units are consistent
					if (!AreUnitsLegit(pigmentQuantityList, melbezaDatabaseConverterData, logger, i, recordAsString))
					{
						_totalRecordsDiscarded++;
						continue;
					}

					// Jira-549, Now try to scale the cansizes
					var originalCanSizeBitMask = availCanSizeBitMask;
					// Bits are only narrowed here, never added. Bit n stands for
					// CanNameVolumeList[n].
					availCanSizeBitMask = UpdateCanSizeBitMask(
						formulaScaler,
						isDistinctCans,
						availCanSizeBitMask,
						pigmentQuantityList,
						melbezaDatabaseConverterData.CanNameVolumeList,
						volume,
						enforceFormulaScalingAndRounding,
						logger,
						i,
						recordAsString);

					// A record whose mask started at 0 is never treated as having lost its can
					// sizes.
					if (DidAllCanSizesGetDropped(originalCanSizeBitMask, availCanSizeBitMask))
					{
						logger.LogError("All can sizes for this formula failed to scale.  Ignoring this formula", i, recordAsString);
						_totalRecordsDiscarded++;
						continue;
					}

					// Jira-549, Create the formula..win you say....
					var formulaColorItem = new SoldaTix.FormulaColorItem
					{
						ColorCollectionItem = new SoldaTix.ColorCollectionItem
						{
							CanSize  = melbezaDatabaseConverterData.CanNameVolumeList[canSizeIndex].Name,
							CanVolume = volume,
							Name     = colorName,
							Number   = formulaNumber,
							Base     = baseName
						},

						PigmentQuantityList  = pigmentQuantityList,
						CanSize              = melbezaDatabaseConverterData.CanNameVolumeList[canSizeIndex].Name,
						CanVolume            = (float) volume,

						// BaseDisplayName and BaseIdentifierName are the same in this context
						BaseDisplayName      = baseName,
						BaseIdentifierName   = baseName,

						PopupMessage         = popupMessage,

						// Jira-581
						Option1Value = option1,
						Option2Value = option2,
						Option3Value = option3,
						Option4Value = option4
					};

					// The key covers name, number and the four options only. The same colour in
					// another base or can size therefore counts as a duplicate, and the first
					// record read wins.
					var colorModelKey = GetKey(formulaColorItem);
					if (colorModelCrcCheckDictionary.ContainsKey(colorModelKey))
					{
						// Jira-424: If we think that the formula record is a duplicate, report
						// it as an error.
						logger.LogError("Duplicate record detected.  This record will be ignored.", i, recordAsString); 
						_totalRecordsDiscarded++;
						continue;
					}
					else
					{
						colorModelCrcCheckDictionary.Add(colorModelKey, "");
					}

					// DateTime.Now stamps local time, not UTC.
					melbezaDatabaseConverterData.MelbezaDatabaseColors.Add(
						new SoldaTix.MelbezaDatabaseConverterDataItem
						{
							FormulaColorItem = formulaColorItem,
							CanSizeBitMask   = availCanSizeBitMask,
							DateStored       = DateTime.Now
						});
				}
				catch( Exception ex )
				{
					logger.LogError( String.Format("Error loading CRF record [{0}]", i) );
					logger.LogError( ex.StackTrace );
				}
			}


			// Sorting happens once, after every record has added its pigment names.
			melbezaDatabaseConverterData.ColorantList.Sort();
			discardedRecords = _totalRecordsDiscarded;
			logger.LogInfo( String.Format("CRF file [{0}] successfully converted", crfFileName) );
			logger.LogInfo(String.Format("There are {0} total records to convert", crfRecords.Length));
		}

		/// <summary>
		/// A unit below 1.0e-004 is treated as not configured. Any nonzero amount in that unit
		/// rejects the whole formula, and the first bad quantity stops the check.
		/// </summary>
		private bool AreUnitsLegit(IEnumerable<SoldaTix.IPigmentQuantity> pigmentQuantityList, SoldaTix.IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IConversionLogger logger, int recordNumber, string recordAsString)
		{
			foreach (var pigmentQuantity in pigmentQuantityList)
			{
				if (pigmentQuantity.SubSubMinorAmount > 0 && melbezaDatabaseConverterData.SubSubMinorUnit < 1.0e-004)
				{
					logger.LogError(
						"The subsubminor units specified in the CRF are not defined in FORMBOOK.ini.  Ignoring this formula",
						recordNumber,
						recordAsString);

					return false;
				}

				if (pigmentQuantity.SubMinorAmount > 0 && melbezaDatabaseConverterData.SubMinorUnit < 1.0e-004)
				{
					logger.LogError("The subminor units specified in the CRF are not defined in FORMBOOK.ini.  Ignoring this formula",
						recordNumber,
						recordAsString);

					return false;
				}

				if (pigmentQuantity.MinorAmount > 0 && melbezaDatabaseConverterData.MinorUnit < 1.0e-004)
				{
					logger.LogError("The minor units specified in the CRF are not defined in FORMBOOK.ini.  Ignoring this formula",
						recordNumber,
						recordAsString);

					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// An original mask of 0 means no distinct cans were requested, so this cannot be a loss.
		/// </summary>
		private static bool DidAllCanSizesGetDropped(int originalCanSizeBitMask, int canSizeBitMask)
		{
			return canSizeBitMask == 0 && originalCanSizeBitMask != 0;
		}

		// Jira-397
		private int GetFirstValidPigmentQuantities(SoldaTix.IMelbezaDatabaseConverterData melbezaDatabaseConverterData, int recordNumber, IList<SoldaTix.IPigmentQuantity> pigmentQuantityList, string recordAsString, CRFRecord crfRecord, int canSizeIndex )
		{
			// Every attempt scales from the native can. With a native volume of 1 and a later can
			// of 4, scaleBy is 4. The first pass has scaleBy 1.
			var originalVolume = GetVolumeForCanSizeIndex(melbezaDatabaseConverterData.CanNameVolumeList, canSizeIndex);
			var lastResult = EPigmentLoadResult.Ok;
			for (var i = canSizeIndex; i < melbezaDatabaseConverterData.CanNameVolumeList.Count; i++)
			{
				var scaleBy = GetVolumeForCanSizeIndex(melbezaDatabaseConverterData.CanNameVolumeList, i) / originalVolume;
				// The list is shared with the caller, so each attempt must start empty.
				pigmentQuantityList.Clear();

				var result = LoadPigmentQuantitiesForRecord(crfRecord, melbezaDatabaseConverterData, pigmentQuantityList, (float) scaleBy);
				lastResult = result;
				// A fractional sub-minor with no sub-sub-minor unit can become whole in a larger
				// can, so the search moves on instead of giving up.
				if (result == EPigmentLoadResult.InvalidQuantity)
				{
				    _logger.LogError(
						"Sub-minor value contains a fractional value and sub-sub-minor unit is 0. Will try next larger can size.",
						recordNumber,
						recordAsString);

					continue;
				}

				// A name error does not depend on can size, so no larger can is tried.
				if (result == EPigmentLoadResult.InvalidName)
				{
					string legacyMaxLength = "";
					if (_isLegacyCd)
					{
						// 1.6.18 Support for CoPrism products in the DMV
						legacyMaxLength = string.Format(" (max length is {0} if ColorDesigner 10.5 support is disabled)", MaximumColorantNameLength);
					}

					_logger.LogError(
						string.Format("A colorant name exceeds maximum length of {0}{1}.  This formula will be ignored.", MaxColorantNameLength, legacyMaxLength),
						recordNumber,
						recordAsString);

					return -1;
				}

				if (result == EPigmentLoadResult.Error)
				{
					return -1;
				}

				// A list that is empty after zero-amount colorants were skipped passes, because
				// All is true for no items.
				if (IsPigmentQuantityListValid(pigmentQuantityList))
				{
					canSizeIndex = i;
					break;
				}
			}

			if (lastResult == EPigmentLoadResult.InvalidQuantity)
			{
				return -1;
			}

			return canSizeIndex;
		}

		// Jira-397
		// Scaling support removed from charm requirement
		private static bool IsPigmentQuantityListValid(IEnumerable<SoldaTix.IPigmentQuantity> pigmentQuantityList)
		{
			return pigmentQuantityList.All(IsPigmentQuantityValid);
		}

		/// <summary>
		/// At least one of the four amounts must be positive.
		/// </summary>
		private static bool IsPigmentQuantityValid(SoldaTix.IPigmentQuantity pigmentQuantity)
		{
		    return pigmentQuantity.MajorAmount > 0 ||
		           pigmentQuantity.MinorAmount > 0 ||
		           pigmentQuantity.SubMinorAmount > 0 ||
		           pigmentQuantity.SubSubMinorAmount > 0;
		}

		private static string GetKey(SoldaTix.IFormulaColorItem formulaColorItem)
		{
			return formulaColorItem.ColorCollectionItem.Name +
			       formulaColorItem.ColorCollectionItem.Number +
			       formulaColorItem.Option1Value +
			       formulaColorItem.Option2Value +
			       formulaColorItem.Option3Value +
			       formulaColorItem.Option4Value;
		}

		// Jira-397
		private bool ArePigmentQuantitiesValid(CRFRecord crfRecord)
		{
			// Each colorant record triggers a trial load of the whole record. Only the exception
			// matters.
			foreach (var colorantRecord in crfRecord.GetColorantRecords())
			{
				if (string.IsNullOrEmpty(colorantRecord.ColorantName))
				{
					continue;
				}

				if (IsColorantRecordAlternateMethod1(colorantRecord))
				{
					// A trailing dash means there is no amount in the colorant name
					if (colorantRecord.ColorantName.LastIndexOf("-", StringComparison.Ordinal) == colorantRecord.ColorantName.Length - 1)
					{
						return false;
					}
				}
				else if (SoldaTix.Utility.StringUtils.IsEmpty(colorantRecord.MajorAmount) &&
				         SoldaTix.Utility.StringUtils.IsEmpty(colorantRecord.MinorAmount) &&
				         SoldaTix.Utility.StringUtils.IsEmpty(colorantRecord.SubMinorAmount) &&
				         SoldaTix.Utility.StringUtils.IsEmpty(colorantRecord.SubSubMinorAmount))
				{
					return false;
				}

				// Trial load against throw-away data to detect amounts that can't be parsed
				try
				{
					// The trial load goes into throw-away data so the real ColorantList gets no
					// names from records that are later rejected.
					LoadPigmentQuantitiesForRecord(
						crfRecord,
						new SoldaTix.MelbezaDatabaseConverterData { ColorantList = new List<string>() },
						new List<SoldaTix.IPigmentQuantity>(),
						1f);
				}
				catch (Exception)
				{
					return false;
				}
			}

			return true;
		}

		private EPigmentLoadResult LoadPigmentQuantitiesForRecord(CRFRecord crfRecord, SoldaTix.IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IList<SoldaTix.IPigmentQuantity> pigmentQuantityList, float scaleFormulaAmount)
		{
			// The first named colorant decides the method for every colorant in the record.
			var firstTime = true;
			var isAlternateMethod1 = false;

			// Base Wombat Conversion Algorithm
			foreach (var colorantRecord		in crfRecord.GetColorantRecords())
			{
				if (!string.IsNullOrEmpty(colorantRecord.ColorantName))
				{
					float majorAmountFloat;
					float minorAmountFloat;
					float subMinorAmountFloat;
					float subSubMinorAmountFloat;

					// By default the pigment name is the same as the colorant name.
					var pigmentName = colorantRecord.ColorantName;

					if (firstTime)
					{
						isAlternateMethod1 = IsColorantRecordAlternateMethod1(colorantRecord);
					}

					if (isAlternateMethod1)
					{
						var posDash = colorantRecord.ColorantName.LastIndexOf("-", StringComparison.Ordinal);
						var posY    = colorantRecord.ColorantName.LastIndexOf("Y", StringComparison.Ordinal);
						// A Y that comes before the last dash belongs to the pigment name, not the
						// amount.
						if (posY < posDash)
						{
							posY = -1;
						}
						var posDot  = colorantRecord.ColorantName.LastIndexOf(".", StringComparison.Ordinal);

						// Get the pigment name from the first characters from a colorant name
						// that uses method 1:   e.g. UW-305-2.3Y.1 -> UW-305
						pigmentName = colorantRecord.ColorantName.Substring(0, posDash);

						// Get the major characters from a colorant name that uses: method 1:   e.g. UW-305-2.3Y.1 -> 2 OR TR061-.28 -> 0
						majorAmountFloat = SoldaTix.Utility.StringUtils.ToFloat(posY > 0 ? colorantRecord.ColorantName.Substring(posDash + 1, posY - posDash - 1) : "0");

						// Scale the Major amount.
						majorAmountFloat *= scaleFormulaAmount;

						// get the Minor chars from a colorant name that uses method 1:   e.g. UW-305-2.3Y.1 -> 3 OR TR061-.28 -> 28
						string minorChars;
						if (posY > 0)
						{
							minorChars = posDot > 0 ? colorantRecord.ColorantName.Substring(posY + 1, posDot - posY - 1) : colorantRecord.ColorantName.Substring(posY + 1);
						}
						else
						{
							minorChars = posDot > 0 ? colorantRecord.ColorantName.Substring(posDash + 1, posDot - posDash - 1) : colorantRecord.ColorantName.Substring(posDash + 1);
						}
						minorAmountFloat = SoldaTix.Utility.StringUtils.ToFloat(minorChars);
						minorAmountFloat *= scaleFormulaAmount;

						// Get the sub minor and sub sub minor chars from a colorant name that uses method 1:  e.g. UW-305-2.3Y.1 -> 1 OR TR061-.28 -> 0
						subMinorAmountFloat = 0;
						subSubMinorAmountFloat  = 0;

						// There is no subMinor unit defined in FORMBOOK.INI (in the DMV)
						if (posDot > 0)
						{
							// The substring keeps the dot, so ".1" is read as 0.1.
							float subAmountFloat = SoldaTix.Utility.StringUtils.ToFloat(colorantRecord.ColorantName.Substring(posDot));

							// Scale the sub minor amount
							subAmountFloat *= scaleFormulaAmount;

							if (melbezaDatabaseConverterData.SubMinorUnit > 0)
							{
								// With SubMinorUnit 4, one sub-minor is 0.25 of a minor, so 0.5
								// becomes 2 sub-minor and leaves no remainder.
								var minorAsSubMinorAmount = (1.0f / melbezaDatabaseConverterData.SubMinorUnit);
								subMinorAmountFloat = (int)(subAmountFloat / minorAsSubMinorAmount);

								if (subMinorAmountFloat > 0)
								{
									subAmountFloat -= (subMinorAmountFloat * minorAsSubMinorAmount);
								}
							}

							// If a sub sub minor unit (not in DMV) is defined, add it to the subminor amount.
							if (melbezaDatabaseConverterData.SubSubMinorUnit > 0 )
							{
								// Is minor unit defined
								float minorAsSubSubMinorAmount;
								if (melbezaDatabaseConverterData.SubMinorUnit > 0)
								{
									minorAsSubSubMinorAmount = (1.0f / (melbezaDatabaseConverterData.SubMinorUnit * melbezaDatabaseConverterData.SubSubMinorUnit));
								}
								else
								{
									minorAsSubSubMinorAmount = (1.0f / melbezaDatabaseConverterData.SubSubMinorUnit);
								}

								// Whatever is left after the sub-minor split is truncated into
								// whole sub-sub-minor counts.
								subSubMinorAmountFloat = (int)(subAmountFloat / minorAsSubSubMinorAmount);
							}
						}


						// subSubMinor good to subMinor
						if (melbezaDatabaseConverterData.SubSubMinorUnit > 0 && subSubMinorAmountFloat >= melbezaDatabaseConverterData.SubSubMinorUnit)
						{
							// Each carry passes whole overflow up one unit and keeps the
							// remainder. With MinorUnit 48, a minor of 50 becomes major +1 and
							// minor 2.
							var increment = (int) (subSubMinorAmountFloat / melbezaDatabaseConverterData.SubSubMinorUnit);
							subMinorAmountFloat += increment;
							subSubMinorAmountFloat %= melbezaDatabaseConverterData.SubSubMinorUnit;
						}

						// subMinor good to minor
						if (melbezaDatabaseConverterData.SubMinorUnit > 0 && subMinorAmountFloat >= melbezaDatabaseConverterData.SubMinorUnit)
						{
							var increment = (int) (subMinorAmountFloat / melbezaDatabaseConverterData.SubMinorUnit);
							minorAmountFloat += increment;
							subMinorAmountFloat %= melbezaDatabaseConverterData.SubMinorUnit;
						}

						// minor good to major
						if (melbezaDatabaseConverterData.MinorUnit > 0 && minorAmountFloat >= melbezaDatabaseConverterData.MinorUnit)
						{
							var increment = (int) (minorAmountFloat / melbezaDatabaseConverterData.MinorUnit);
							majorAmountFloat += increment;
							minorAmountFloat %= melbezaDatabaseConverterData.MinorUnit;
						}
					}
					else
					{
						// "SoldaTix.Utility.StringUtils.ToFloat" throws "InvalidCastException"....so detect it
						// and return a real error description.
						try
						{
							// The amount columns are used only when the name does not carry the
							// amount itself.
							majorAmountFloat    = SoldaTix.Utility.StringUtils.ToFloat(colorantRecord.MajorAmount);
							minorAmountFloat    = SoldaTix.Utility.StringUtils.ToFloat(colorantRecord.MinorAmount);
							subMinorAmountFloat = SoldaTix.Utility.StringUtils.ToFloat(colorantRecord.SubMinorAmount);
							subSubMinorAmountFloat  = SoldaTix.Utility.StringUtils.ToFloat(colorantRecord.SubSubMinorAmount);
						}
						catch( InvalidCastException ex )
						{
							_logger.LogError( String.Format( "Color [{0}] has an invalid amount for colorant [{1}]. Message: [{2}]",
							                                 crfRecord.ColorName, colorantRecord.ColorantName, ex.Message ));
							return EPigmentLoadResult.Error;
						}

		                // Fix for MX-148: Distinct cans bug
		                if(IsFloatZero(majorAmountFloat) && 
		                    IsFloatZero(minorAmountFloat) && 
		                    IsFloatZero(subMinorAmountFloat) && 
		                    IsFloatZero(subSubMinorAmountFloat))
		                {
		                    _logger.LogWarning(String.Format(
		                        "Color [{0}] has zero amount for colorant [{1}]. - Formula: [{2}]",
		                        crfRecord.ColorName, colorantRecord.ColorantName, _crfEngine.GetRecordAsString(crfRecord)));
		                    continue;
		                }

						// Scale the Major amount.
						majorAmountFloat           *= scaleFormulaAmount;
						minorAmountFloat		   *= scaleFormulaAmount;
						subMinorAmountFloat		   *= scaleFormulaAmount;
						subSubMinorAmountFloat     *= scaleFormulaAmount;

						// Adjust the sub minor to the new scaled values.
						var subMinorValue = 1.0f / (melbezaDatabaseConverterData.SubMinorUnit * melbezaDatabaseConverterData.SubSubMinorUnit);

						// Crtitical: The following error checking code must be continually updated to foresee
						// every possible error situation, otherwise inappropriate "nasty-gram"-like errors
						// may occur.

						if (!IsWhole(majorAmountFloat))
						{
							// Major is scaled to some fractional amount, so we add it to the sub minor,
							// and it eventually make it's way to the minor field.
							var majorInt = (int) majorAmountFloat;
							// The fractional major is pushed down into sub-sub-minor counts and
							// weighted by MinorUnit, so the carries below can rebuild whole
							// minors.
							var subMinorIncr = (majorAmountFloat - majorInt) / subMinorValue;
							majorAmountFloat = majorInt;

							subSubMinorAmountFloat += subMinorIncr * melbezaDatabaseConverterData.MinorUnit;

							majorInt = (int) subSubMinorAmountFloat;
							// Values such as 2.9999991 are rounded to 3 so the later truncation
							// does not drop a unit.
							if (subSubMinorAmountFloat - majorInt > .99)
							{
								// this is because of the way the following section of code is written.  It does not
								// restrict values to be as close to whole numbers as we expect them to.  So if we get
								// a result like 2.9999991, we want the code that follows to round the result up to 3
								// rather than having it truncate to 2.99
								subSubMinorAmountFloat = (float) Math.Round(subSubMinorAmountFloat, 0);
							}
						}

						if (!IsWhole(minorAmountFloat))
						{
							var minorInt = (int) minorAmountFloat;
							var subMinorIncr = (minorAmountFloat - minorInt) / subMinorValue;

							minorAmountFloat = minorInt;
							subSubMinorAmountFloat += subMinorIncr;
						}

						if (!IsWhole(subMinorAmountFloat))
						{
							// Defensive coding -- this should never happen.
							if (Math.Abs(melbezaDatabaseConverterData.SubSubMinorUnit - 0f) < .00001f)
							{
							    return EPigmentLoadResult.InvalidQuantity;
							}


							var subMinorInt = (int) subMinorAmountFloat;
							var subSubMinorIncr = (subMinorAmountFloat - subMinorInt) * melbezaDatabaseConverterData.SubSubMinorUnit;

							subMinorAmountFloat = subMinorInt;
							subSubMinorAmountFloat += subSubMinorIncr;
						}

						// These carries must run after the fractions are pushed down, smallest
						// unit first, so each overflow can travel all the way to the major amount.
						if (melbezaDatabaseConverterData.SubSubMinorUnit > 0 && subSubMinorAmountFloat >= melbezaDatabaseConverterData.SubSubMinorUnit)
						{
							var increment = (int) (subSubMinorAmountFloat / melbezaDatabaseConverterData.SubSubMinorUnit);
							subMinorAmountFloat += increment;
							subSubMinorAmountFloat %= melbezaDatabaseConverterData.SubSubMinorUnit;
						}

						// subMinor good to minor
						if (melbezaDatabaseConverterData.SubMinorUnit > 0 && subMinorAmountFloat >= melbezaDatabaseConverterData.SubMinorUnit)
						{
							var increment = (int) (subMinorAmountFloat / melbezaDatabaseConverterData.SubMinorUnit);
							minorAmountFloat += increment;
							subMinorAmountFloat %= melbezaDatabaseConverterData.SubMinorUnit;
						}

						// minor good to major
						if (melbezaDatabaseConverterData.MinorUnit > 0 && minorAmountFloat >= melbezaDatabaseConverterData.MinorUnit)
						{
							var increment = (int) (minorAmountFloat / melbezaDatabaseConverterData.MinorUnit);
							majorAmountFloat += increment;
							minorAmountFloat %= melbezaDatabaseConverterData.MinorUnit;
						}
					}

					// Now create a quantity record with the info we pulled from
					// the colorant record.
					pigmentQuantityList.Add(
						new SoldaTix.PigmentQuantity
						{
							PigmentName     = pigmentName,  // {this was "colorantRecord.ColorantName" (1.5.3.0 and earlier}
							MajorAmount     = majorAmountFloat,
							MinorAmount     = minorAmountFloat,
							SubMinorAmount  = subMinorAmountFloat,
							SubSubMinorAmount   = subSubMinorAmountFloat
						});

					// Names are recorded without duplicates, and only for colorants that were
					// actually added.
					if (!melbezaDatabaseConverterData.ColorantList.Contains(pigmentName))
					{
						melbezaDatabaseConverterData.ColorantList.Add(pigmentName);
					}

					firstTime = false;
				}
			}

			return EPigmentLoadResult.Ok;
		}

		private static bool IsFloatZero( float val )
		{
			// The float.Epsilon tolerance makes this an exact zero test.
			return Math.Abs(val - 0.0f) < float.Epsilon;
		}

		// Jira-397
		private static bool IsColorantRecordAlternateMethod1( CRFColorantRecord colorantRecord )
		{
			// Alternate method 1 means the name has a dash and every amount column is empty, "0"
			// or a single space.
			return colorantRecord.ColorantName.Contains("-") &&
				   IsAltMeth1Fld(colorantRecord.MajorAmount) &&
				   IsAltMeth1Fld(colorantRecord.MinorAmount) &&
				   IsAltMeth1Fld(colorantRecord.SubMinorAmount) &&
				   IsAltMeth1Fld(colorantRecord.SubSubMinorAmount);
		}

		// Jira-397: Scaling support removed from charm requirement
		private static bool IsWhole(float num)
		{
			// The cast truncates, so the fractional part is tested against 1e-6.
			return System.Math.Abs(num - (int)num - 0.0f) < 0.000001f;
		}

		private string GetPopupMessageId(
			string popupMessage, 
			IList<string> customMessagesAndIDs,
			int recordNumber,
			string recordAsString, 
			IConversionLogger logger)
		{
			// An empty message maps to id "0" and does not fix the file's message mode.
			if (string.IsNullOrEmpty(popupMessage))
			{
				return "0";
			}

			int popupMessageId;
			// The first non-empty message fixes the mode for the rest of the file. Numeric ids and
			// text messages cannot then be mixed.
			if (int.TryParse(popupMessage, out popupMessageId))
			{
				if (_messageIdType == MessageIDType.Message)
				{
					logger.LogError(
						"The Message ID field for this record is invalid.  The previous records in this file have message descriptions, but this record does not.  Ignoring this record.",
						recordNumber,
						recordAsString);

					_totalRecordsDiscarded++;
					return null;
				}

				_messageIdType = MessageIDType.Numeric;
				return popupMessage;
			}

			if (_messageIdType == MessageIDType.Numeric)
			{
				logger.LogError(
					"The Message ID field for this record is invalid.  The previous records in this file have numeric message ids, but this record does not.  Ignoring this record.",
					recordNumber,
					recordAsString);

				_totalRecordsDiscarded++;
				return null;
			}

			_messageIdType = MessageIDType.Message;

			if (!customMessagesAndIDs.Contains(popupMessage))
			{
				customMessagesAndIDs.Add(popupMessage);
			}

			// A text message gets a 1-based id from its position, so the first distinct message
			// becomes "1". A repeated message keeps its earlier id.
			return (customMessagesAndIDs.IndexOf(popupMessage) + 1).ToString(CultureInfo.InvariantCulture);
		}

		private static int GetCanSizeBitMask( string availCanField, bool isDistinctCans )
		{
			var availDistinctCanSizes = 0;

			if (isDistinctCans && availCanField.Contains("="))
			{
				// Only the text after the last '=' is read, so "CANS=5" gives 5, which sets bits 0
				// and 2. A parse failure leaves 0.
				Int32.TryParse(availCanField.Substring(availCanField.LastIndexOf("=", StringComparison.Ordinal) + 1), out availDistinctCanSizes);
			}

			return availDistinctCanSizes;
		}

		private static bool IsAltMeth1Fld(string fld)
		{
			return SoldaTix.Utility.StringUtils.IsEmpty(fld) ||
				   (fld.Equals("0") || fld.Equals(" "));
		}

		private int GetCanSizeIndex(
			int    lineNum, 
			string line,
			IConversionLogger logger,
			string canSizeField,
			SoldaTix.IMelbezaDatabaseConverterData melbezaDatabaseConverterData)
		{
			int canSizeIndex;

			// A negative number passes both checks and is returned as it is. The caller rejects it
			// through its own < 0 test.
			if (!Int32.TryParse(canSizeField, out canSizeIndex))
			{
				logger.LogError(
					String.Format("The Can Size Code [{0}] is invalid.  This must be a numeric value.  Ignoring this Formula", canSizeField),
					lineNum,
					line);

				_totalRecordsDiscarded++;
				return -1;
			}

			if (canSizeIndex >= melbezaDatabaseConverterData.CanNameVolumeList.Count)
			{
				logger.LogError(
					String.Format("The Can Size Code [{0}] is invalid.  There are [{1}] can sizes, so index must be 0-{2}.  Ignoring this Formula",
					              canSizeIndex,
					              melbezaDatabaseConverterData.CanNameVolumeList.Count,
					              melbezaDatabaseConverterData.CanNameVolumeList.Count-1),
					              lineNum,
					              line);

				_totalRecordsDiscarded++;
				return -1;
			}

			return canSizeIndex;
		}

		private static double GetVolumeForCanSizeIndex(IList<SoldaTix.CanNameVolume> canNameVolumeList, int canSizeIndex)
		{
			return canNameVolumeList[canSizeIndex].Volume;
		}

		private static int UpdateCanSizeBitMask(
			SoldaTix.Formulation.IFormulaScaler formulaScaler,
			bool isDistinctCans,
			int canSizeBitMask, 
			IEnumerable<SoldaTix.IPigmentQuantity> pigmentQuantityList, 
			IList<SoldaTix.CanNameVolume> canNameVolumeList, 
			double nativeCanVolume,
			bool enforceFormulaScalingAndRounding,
			IConversionLogger logger,
			int lineNumber,
			string record)
		{
			// Returning 0 here matches GetCanSizeBitMask, which also gives 0 when distinct cans
			// are off.
			if (!isDistinctCans)
			{
				return 0;
			}

			// Loop though each bit set within the canSizeBitMask (bit=able) and see if any given color
			// can actually be dispensed into that can.  If not, turn off that bit.  We do this by
			// checking to see if the scale results in rounding the colors whole shots to zero.

			var updatedCanSizeBitMask = 0;
			var availBitMask = canSizeBitMask;
			var idx = 0;

			while (availBitMask > 0)
			{
				// Bits beyond the configured can sizes are dropped.
				if (idx >= canNameVolumeList.Count)
				{
					break;
				}

				if ((availBitMask & 1) != 0)
				{
					// Scaling is relative to the native can. With a target of 4 and a native
					// volume of 1, the ratio is 4.
					var ratio = canNameVolumeList[idx].Volume / nativeCanVolume;

					var canScaleSuccess = true;
					// One test object is reused for every colorant, so all amount fields are
					// overwritten before each scale.
					var testSubject     = new SoldaTix.PigmentQuantity();

					if (pigmentQuantityList != null)
					{
						foreach (var pq in pigmentQuantityList)
						{
							// These fields are not typically set, copy them anyway
							testSubject.MajorAmount     = pq.MajorAmount;
							testSubject.MinorAmount     = pq.MinorAmount;
							testSubject.SubMinorAmount  = pq.SubMinorAmount;
							testSubject.SubSubMinorAmount   = pq.SubSubMinorAmount;

							// critical
							testSubject.Amount = pq.Amount;

							formulaScaler.ScaleBy(ratio, testSubject);
							if (ColorantScaledToZeroAmount(testSubject))
							{
								// Flag that we found a scaled-to-zero colorant
								canScaleSuccess = false;

								// Jira 606
								// Log an error and then act on it according to the config item: "Enforce Formula Scaling And Rounding Rules".
								// Note that this will report this issue on every formula being scaled.
								// This scrolls the issue of too large can sizes way ahead in the log.
								// Unfortunately this fix just tells the user the cansizes they need to
								// remove and not which formula they need to remove it from.
								var text = String.Format("The colorant \"{0}\" does not scale properly for the \"{1}\" cansize. ", pq.PigmentName, canNameVolumeList[idx].Name);
								if(enforceFormulaScalingAndRounding)
								{
									logger.LogError(text + "This can size will be removed (Scaling and rounding enforcement is on).", lineNumber, record);
									// The first colorant that scales to zero settles the outcome
									// for this can size.
									break;
								}

								logger.LogWarning(text + "This can size will be used anyway (Scaling and rounding enforcement is off).", lineNumber, record);
								break;
							}
						}
					}

					// if enforceFormulaScalingAndRounding is not enabled, we "enforce" the opposite, i.e., we do not allow
					// scaled-too-zero colorants to disqualify a formula from use.
					if (canScaleSuccess || !enforceFormulaScalingAndRounding)
					{
						updatedCanSizeBitMask |= (1 << idx);
					}
				}

				availBitMask >>= 1;
				idx++;
			}

			return updatedCanSizeBitMask;
		}

		// Jira-82: This is necessary because we need to make sure that when
		// we scale our base by the PC User provided ratio, that each specified
		// colorant resulting is exactly zero.  Discovered while implementing 
		// distinct cans.
		private static bool ColorantScaledToZeroAmount(
			SoldaTix.PigmentQuantity scaledPigmentQuantity)
		{
			// Only Amount is compared, after the scaler has run.
			return Math.Abs(scaledPigmentQuantity.Amount - 0.0) < 0.0000001;
		}

		private bool ValidateBaseName(
			string field, 
			int lineNum, 
			string line, 
			IConversionLogger logger)
		{
			if (string.IsNullOrEmpty(field))
			{
				logger.LogError("Base name is missing.  This record will be ignored.", lineNum, line);
				_totalRecordsDiscarded++;
				return false;
			}

			return true;
		}

		// Jira-581
		private bool ValidateOptions(string option1, string option2, string option3, string option4, int lineNum, string line)
		{
			if (SoldaTix.Utility.StringUtils.IsEmpty(option1) &&
			    SoldaTix.Utility.StringUtils.IsEmpty(option2) &&
			    SoldaTix.Utility.StringUtils.IsEmpty(option3) &&
			    SoldaTix.Utility.StringUtils.IsEmpty(option4))
			{
				_logger.LogError("Formula record is invalid because it does not contain any valid menu items", lineNum, line);
				_totalRecordsDiscarded++;
				return false;
			}

			return true;
		}

		private enum MessageIDType
		{
			NotSet,
			Numeric,
			Message
		}

		#endregion
	}


	[FileHelpers.DelimitedRecord(",")]
	public class CRFRecord
	{
		[FileHelpers.FieldQuoted('"', FileHelpers.QuoteMode.OptionalForBoth, FileHelpers.MultilineMode.NotAllow)]
		public string ColorName;								// Field 0

		[FileHelpers.FieldQuoted('"', FileHelpers.QuoteMode.OptionalForBoth, FileHelpers.MultilineMode.NotAllow)]
		public string ColorNumber;								// Field 1

		// Jira 581
		[FileHelpers.FieldQuoted('"', FileHelpers.QuoteMode.OptionalForBoth, FileHelpers.MultilineMode.NotAllow)]
		public string Option1;									// Field 2

		[FileHelpers.FieldQuoted('"', FileHelpers.QuoteMode.OptionalForBoth, FileHelpers.MultilineMode.NotAllow)]
		public string Option2;									// Field 3

		[FileHelpers.FieldQuoted('"', FileHelpers.QuoteMode.OptionalForBoth, FileHelpers.MultilineMode.NotAllow)]
		public string Option3;									// Field 4

		[FileHelpers.FieldQuoted('"', FileHelpers.QuoteMode.OptionalForBoth, FileHelpers.MultilineMode.NotAllow)]
		public string Option4;									// Field 5

		/// <summary>
		/// These two fields are not declared as quoted.
		/// </summary>
		public string CanSizeIndex;								// Field 6

		[FileHelpers.FieldQuoted('"', FileHelpers.QuoteMode.OptionalForBoth, FileHelpers.MultilineMode.NotAllow)]
		public string BaseName;									// Field 7

		public string ColorantName1;							// Field 8
		public string Ounces1;									// Field 9
		public string Shots1;									// Field 10
		public string HalfShots1;								// Field 11
		public string QuarterShots1;							// Field 12

		public string ColorantName2;							// Field 13
		public string Ounces2;									// Field 14
		public string Shots2;									// Field 15
		public string HalfShots2;								// Field 16
		public string QuarterShots2;							// Field 17

		public string ColorantName3;							// Field 18
		public string Ounces3;									// Field 19
		public string Shots3;									// Field 20
		public string HalfShots3;								// Field 21
		public string QuarterShots3;							// Field 22

		public string ColorantName4;							// Field 23
		public string Ounces4;									// Field 24
		public string Shots4;									// Field 25
		public string HalfShots4;								// Field 26
		public string QuarterShots4;							// Field 27

		public string ColorantName5;							// Field 28
		public string Ounces5;									// Field 29
		public string Shots5;									// Field 30
		public string HalfShots5;								// Field 31
		public string QuarterShots5;							// Field 32

		public string ColorantName6;							// Field 33
		public string Ounces6;									// Field 34
		public string Shots6;									// Field 35
		public string HalfShots6;								// Field 36
		public string QuarterShots6;							// Field 37

		public string ColorantName7;							// Field 38
		public string Ounces7;									// Field 39
		public string Shots7;									// Field 40
		public string HalfShots7;								// Field 41
		public string QuarterShots7;							// Field 42

		public string AvailableCanBitMask;						// Field 43

		/// <summary>
		/// Because this field is optional, 44-field lines still load. Their popup message then maps
		/// to id "0".
		/// </summary>
		[FileHelpers.FieldQuoted('"', FileHelpers.QuoteMode.OptionalForBoth, FileHelpers.MultilineMode.NotAllow)]
		[FieldOptional]
		public string PopupMessage;								// Field 44

		// Not part of the record itself, it's just a collection
		// of colorant records
		public IList<CRFColorantRecord> GetColorantRecords()
		{
			// Slots with an empty name are skipped, so gaps are allowed and slot order is kept.
			var colorantList = new List<CRFColorantRecord>();

			if (!string.IsNullOrEmpty(ColorantName1))
			{
				colorantList.Add(new CRFColorantRecord(ColorantName1, Ounces1, Shots1,
				                                       HalfShots1, QuarterShots1));
			}

			if (!string.IsNullOrEmpty(ColorantName2))
			{
				colorantList.Add(new CRFColorantRecord(ColorantName2, Ounces2, Shots2,
				                                       HalfShots2, QuarterShots2));
			}

			if (!string.IsNullOrEmpty(ColorantName3))
			{
				colorantList.Add(new CRFColorantRecord(ColorantName3, Ounces3, Shots3,
				                                       HalfShots3, QuarterShots3));
			}

			if (!string.IsNullOrEmpty(ColorantName4))
			{
				colorantList.Add(new CRFColorantRecord(ColorantName4, Ounces4, Shots4,
				                                       HalfShots4, QuarterShots4));
			}

			if (!string.IsNullOrEmpty(ColorantName5))
			{
				colorantList.Add(new CRFColorantRecord(ColorantName5, Ounces5, Shots5,
				                                       HalfShots5, QuarterShots5));
			}

			if (!string.IsNullOrEmpty(ColorantName6))
			{
				colorantList.Add(new CRFColorantRecord(ColorantName6, Ounces6, Shots6,
				                                       HalfShots6, QuarterShots6));
			}

			if (!string.IsNullOrEmpty(ColorantName7))
			{
				colorantList.Add(new CRFColorantRecord(ColorantName7, Ounces7, Shots7,
				                                       HalfShots7, QuarterShots7));
			}

			return colorantList;
		}
	}
}
