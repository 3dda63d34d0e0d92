/*
 * Looks up a localized display-device name in this assembly's resources, choosing the resource set
 * from the UI culture. The constructor maps the culture name's language prefix to a resource base
 * name once, using English for cultures it does not match. localeDisplayDeviceName then reads the
 * string whose key is the given name from IEULite.Properties plus that base name.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Text;

namespace IEULite
{
    class LocaleDisplayDeviceName
    {
        private const string RESOURCE_FILE_NAME_DEFAULT = "Resources";
		private const string RESOURCE_FILE_NAME_ENGLISH = "Resources";
		private const string RESOURCE_FILE_NAME_JAPANESE = "Resources-ja";
		private const string RESOURCE_FILE_NAME_FRENCH = "Resources-fr";
		private const string RESOURCE_FILE_NAME_GERMAN = "Resources-de";
		private const string RESOURCE_FILE_NAME_ITALIAN = "Resources-it";
		private const string RESOURCE_FILE_NAME_KOREAN = "Resources-ko";
		private const string RESOURCE_FILE_NAME_PORTUGUESE = "Resources-pt";
		private const string RESOURCE_FILE_NAME_RUSSIAN = "Resources-ru";
		private const string RESOURCE_FILE_NAME_SWEDISH = "Resources-sv";
		private const string RESOURCE_FILE_NAME_SPANISH = "Resources-es";
		private const string RESOURCE_FILE_NAME_SIMPLIFIED_CHINESE = "Resources-zh";

		private string resourceFileName;
		
		public LocaleDisplayDeviceName()
		{
			// The culture is read only here, so later UI culture changes do not affect an existing
			// instance.
			setResourceFileName(System.Globalization.CultureInfo.CurrentUICulture.Name);
		}

		private void setResourceFileName(string language)
		{
			if (language.StartsWith("en"))
			{
				resourceFileName = RESOURCE_FILE_NAME_ENGLISH;
			}
			else if (language.StartsWith("ja"))
			{
				resourceFileName = RESOURCE_FILE_NAME_JAPANESE;
			}
			else if (language.StartsWith("fr"))
			{
				resourceFileName = RESOURCE_FILE_NAME_FRENCH;
			}
			else if (language.StartsWith("de"))
			{
				resourceFileName = RESOURCE_FILE_NAME_GERMAN;
			}
			else if (language.StartsWith("it"))
			{
				resourceFileName = RESOURCE_FILE_NAME_ITALIAN;
			}
			else if (language.StartsWith("ko"))
			{
				resourceFileName = RESOURCE_FILE_NAME_KOREAN;
			}
			else if (language.StartsWith("pt"))
			{
				resourceFileName = RESOURCE_FILE_NAME_PORTUGUESE;
			}
			else if (language.StartsWith("ru"))
			{
				resourceFileName = RESOURCE_FILE_NAME_RUSSIAN;
			}
			else if (language.StartsWith("sv"))
			{
				resourceFileName = RESOURCE_FILE_NAME_SWEDISH;
			}
			else if (language.StartsWith("es"))
			{
				resourceFileName = RESOURCE_FILE_NAME_SPANISH;
			}
			else if (language.StartsWith("zh"))
			{
				// Every zh culture, including zh-TW, uses the single Chinese resource set.
				resourceFileName = RESOURCE_FILE_NAME_SIMPLIFIED_CHINESE;
			}
			else
			{
				resourceFileName = RESOURCE_FILE_NAME_ENGLISH;
			}
		}

		internal string localeDisplayDeviceName(string displayDeviceName)
		{
			Assembly myAssembly = this.GetType().Assembly;
			string buf = "IEULite.Properties." + resourceFileName;
			// A new ResourceManager is built on each call; GetString returns null when no string
			// has that key.
			ResourceManager rm = new ResourceManager(buf, myAssembly);
			return rm.GetString(displayDeviceName);
		}
    }
}
