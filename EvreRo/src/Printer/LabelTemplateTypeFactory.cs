/*
 * Maps localized label template names to ELabelTemplateType values and maps those values back to
 * English names. GetLabelTemplateType compares whole strings exactly, so any name it does not list
 * becomes Custom. GetEnglishLabelTemplateName goes the other way. GetLabelTemplateForceToLandscape
 * swaps each portrait type for its landscape partner. All methods are static and share no state.
 */
namespace EvreRo.Printer
{
	public class LabelTemplateTypeFactory
	{
        /// <summary>
        /// Only two values change: RoundedPortrait becomes RoundedLandscape and WidePortrait
        /// becomes WideStandard. Every other value, including Custom and ShippingLandscape, is
        /// returned as given.
        /// </summary>
        public static ELabelTemplateType GetLabelTemplateForceToLandscape(ELabelTemplateType templateType)
        {
            switch (templateType)
            {
                case ELabelTemplateType.RoundedPortrait:
                    return ELabelTemplateType.RoundedLandscape;
                case ELabelTemplateType.WidePortrait:
                    return ELabelTemplateType.WideStandard;
                default:
                    return templateType;
            }
        }
        
        /// <summary>
        /// The comparison is exact and case-sensitive, so "Wide Standard" gives WideStandard but
        /// "wide standard" gives Custom. A null or unlisted name also reaches the default and gives
        /// Custom.
        /// </summary>
        public static ELabelTemplateType GetLabelTemplateType(string templateName)
		{
			switch (templateName)
			{
				case "Narrow Custom":
				case "smalt brugerdefineret format":
				case "Benutzerdefiniert Schmal":
				case "Angosta Personalizada":
				case "Personnalisé, étroit":
				case "Personnalise, etroit": // This handles the accent marks that can't be created using an xml file
				case "Stretta Personalizzata":
				case "Smal (eigen)":
				case "Estreita Personalizada":
				case "Узкий особый":
				case "窄自定义":
				case "窄自定義":
				case "좁은 범위의 맞춤":
					return ELabelTemplateType.NarrowCustom;
				case "Narrow Standard":
				case "smalt standardformat":
				case "Standard Schmal":
				case "Angosta Estándar":
				case "Standard, étroit":
				case "Standard, etroit":// This handles the accent marks that can't be created using an xml file
				case "Stretta Standard":
				case "Smal (standaard)":
				case "Estreita Padrão":
				case "Узкий стандартный":
				case "窄标准":
				case "窄標準":
				case "좁은 범주의 표준":
					return ELabelTemplateType.NarrowStandard;
				case "Rounded Landscape":
				case "afrundet tværformat":
				case "Querformat Abgerundet":
				case "Horizontal Redondeada":
				case "Paysage, arrondi":
				case "Arrotondata Orizzontale":
				case "Afgerond (liggend)":
				case "Arredondada Paisagem":
				case "Закругленный, альбомн.":
				case "圆形横向":
				case "圓形橫向":
				case "둥글린 풍경사진":
					return ELabelTemplateType.RoundedLandscape;
				case "Rounded Portrait":
				case "afrundet højformat":
				case "Hochformat Abgerundet":
				case "Vertical Redondeada":
				case "Portrait, arrondi":
				case "Arrotondata Verticale":
				case "Afgerond (staand)":
				case "Arredondada Retrato":
				case "Закругленный, книжн.":
				case "圆形纵向":
				case "圓形縱向":
				case "둥글린 인물사진":
					return ELabelTemplateType.RoundedPortrait;
				case "Wide Portrait":
				case "bredt højformat":
				case "Hochformat Breit":
				case "Vertical Ancha":
				case "Portrait, large":
				case "Verticale Larga":
				case "Breed (staand)":
				case "Retrato Larga":
				case "Широкий, книжн.":
				case "宽纵向":
				case "寬縱向":
				case "와이드 포트레이트":
					return ELabelTemplateType.WidePortrait;
				case "Wide Standard":
				case "bredt standardformat":
				case "Standard Breit":
				case "Estándar Ancha":
				case "Standard, large":
				case "Standard Larga":
				case "Standard, largeї":
				case "Breed (standaard)":
				case "Padrão Larga":
				case "Широкий стандартный":
				case "宽标准":
				case "寬標準":
				case "넓은 표준":
					return ELabelTemplateType.WideStandard;
				// This type has only its English name here, so a translated name falls through to
				// Custom.
				case "Shipping Landscape":
					return ELabelTemplateType.ShippingLandscape;
				default:
					return ELabelTemplateType.Custom;
			}
		}

		/// <summary>
		/// The description wins only for Custom with a non-empty desc; otherwise the switch
		/// supplies the English name. Custom with no description returns "Narrow Custom", which
		/// GetLabelTemplateType maps back to NarrowCustom rather than Custom.
		/// </summary>
		public static string GetEnglishLabelTemplateName(ELabelTemplateType templateType, string desc)
		{
            if (!string.IsNullOrEmpty(desc) && templateType == ELabelTemplateType.Custom)
		    {
		    	return desc;
		    }
			switch (templateType)
			{
                case ELabelTemplateType.NarrowCustom:
					return "Narrow Custom";
                case ELabelTemplateType.NarrowStandard:
					return "Narrow Standard";
				case ELabelTemplateType.RoundedLandscape:
					return "Rounded Landscape";
				case ELabelTemplateType.RoundedPortrait:
					return "Rounded Portrait";
				case ELabelTemplateType.WidePortrait:
					return "Wide Portrait";
                case ELabelTemplateType.WideStandard:
					return "Wide Standard";
			    case ELabelTemplateType.ShippingLandscape:
			        return "Shipping Landscape";
				// Custom without a description and any value not listed above end here.
				default:
					return "Narrow Custom";
			}
		}
	}
}
