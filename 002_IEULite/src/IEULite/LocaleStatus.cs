/*
 * Picks a localized string table from the current UI culture and reads named strings from it. The
 * constructor reads CultureInfo.CurrentUICulture once and maps its name to a resource base name.
 * localeStatus then looks up keys in the embedded resource IEULite.Properties.<that name> of this
 * assembly. A later change of the UI culture has no effect on an instance that already exists.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;

namespace IEULite
{
	class LocaleStatus
	{
		const string RESOURCE_FILE_NAME_DEFAULT = "Resources";

		const string RESOURCE_FILE_NAME_ENGLISH = "Resources";
		const string RESOURCE_FILE_NAME_JAPANESE = "Resources-ja";
		const string RESOURCE_FILE_NAME_FRENCH = "Resources-fr";
		const string RESOURCE_FILE_NAME_GERMAN = "Resources-de";
		const string RESOURCE_FILE_NAME_ITALIAN = "Resources-it";
		const string RESOURCE_FILE_NAME_KOREAN = "Resources-ko";
		const string RESOURCE_FILE_NAME_PORTUGUESE = "Resources-pt";
		const string RESOURCE_FILE_NAME_RUSSIAN = "Resources-ru";
		const string RESOURCE_FILE_NAME_SWEDISH = "Resources-sv";
		const string RESOURCE_FILE_NAME_SPANISH = "Resources-es";
		const string RESOURCE_FILE_NAME_SIMPLIFIED_CHINESE = "Resources-zh";

		string resourceFileName;

        public LocaleStatus()
        {
            setResourceFileName( CultureInfo.CurrentUICulture.Name );
        }

		/// <summary>
		/// Matches only the leading language code, so any region works: "pt-BR" and "pt-PT" both
		/// give Resources-pt, and "zh-TW" as well as "zh-CN" give Resources-zh. Checks run in order
		/// and the first prefix that matches wins. A name matching none of them, including the
		/// empty invariant-culture name, falls back to the default, which is the same file as
		/// English.
		/// </summary>
		void setResourceFileName( string language )
		{

			if(language.StartsWith("en"))		//@en_US@en_AU@en_PH
			{
				resourceFileName = RESOURCE_FILE_NAME_ENGLISH;
			}
			else if(language.StartsWith("ja"))		//@ja_JP
			{
				resourceFileName = RESOURCE_FILE_NAME_JAPANESE;
			}
			else if(language.StartsWith("fr"))		//@fr_FR
			{
				resourceFileName = RESOURCE_FILE_NAME_FRENCH;
			}
			else if(language.StartsWith("de"))		//@de_DE
			{
				resourceFileName = RESOURCE_FILE_NAME_GERMAN;
			}
			else if(language.StartsWith("it"))		//@it
			{
				resourceFileName = RESOURCE_FILE_NAME_ITALIAN;
			}
			else if(language.StartsWith("ko"))	//@ko_KR
			{
				resourceFileName = RESOURCE_FILE_NAME_KOREAN;
			}
			else if(language.StartsWith("pt"))	//@pt_BR@pt_PT
			{
				resourceFileName = RESOURCE_FILE_NAME_PORTUGUESE;
			}
			else if(language.StartsWith("ru"))		//@ru
			{
				resourceFileName = RESOURCE_FILE_NAME_RUSSIAN;
			}
			else if(language.StartsWith("sv"))	//@sv_SE
			{
				resourceFileName = RESOURCE_FILE_NAME_SWEDISH;
			}
			else if(language.StartsWith("es"))		//es_ES
			{
				resourceFileName = RESOURCE_FILE_NAME_SPANISH;
			}
			else if(language.StartsWith("zh"))	//@zh_TW@zh_CN
			{
				resourceFileName = RESOURCE_FILE_NAME_SIMPLIFIED_CHINESE;
			}
			else
			{
				resourceFileName = RESOURCE_FILE_NAME_DEFAULT;
			}
		}

		/* ローカライズファイルの読み出し */
		internal string localeStatus( string strStatus )
		{
			// Builds a new ResourceManager on every call from the stored base name; for example,
			// with culture "de-DE" a key is looked up in IEULite.Properties.Resources-de.
			Assembly assembly = this.GetType().Assembly;
			string cname = "IEULite.Properties." + resourceFileName;
			ResourceManager resources = new ResourceManager( cname, assembly );

			return resources.GetString( strStatus );
		}


	} /* class LocaleStatus */

}
