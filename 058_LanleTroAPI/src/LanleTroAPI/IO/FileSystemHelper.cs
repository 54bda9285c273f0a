using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace ModPlusAPI.IO
{
	/// <summary>
	/// Помощник работы с файловой системой
	/// </summary>
	public static class FileSystemHelper
	{
		/// <summary>
		/// Удаляет файл и возвращает управление только после его исчезновения
		/// </summary>
		/// <param name="filepath">Полный путь к файлу</param>
		/// <param name="timeout">Таймаут, по истечению которого возвращается управление</param>
		public static void DeleteFileAndWait(string filepath, int timeout = 10000)
		{
			// Clears read-only and similar attributes, which would otherwise make File.Delete
			// throw.
			File.SetAttributes(filepath, FileAttributes.Normal);
			// определяем папку и имя отслеживаемого файла
			string dir = Path.GetDirectoryName(filepath);
			string fileName = Path.GetFileName(filepath);
			// создаем объект и указываем, что будут отслеживаться файлы
			// с именем fileName в директории dir
			using (var watcher = new FileSystemWatcher(dir, fileName))
			using (var mre = new ManualResetEventSlim())
			{
				// явным образом включаем события файловой системы
				// по умолчанию они включены, но мы лучше
				// сделаем явно, чтобы было понятно
				watcher.EnableRaisingEvents = true;
				// определяем интересующие нас события
				// эти же события можно определять в обработчике и
				// далее выполнять различные действия, например,
				// можно было бы выполнить File.Move(, , true)
				// и по тем же событиям указывать, что файл перемещен
				// а событие удаления в действительности не означало
				// бы удаления, а было бы вызвано операцией перемещения
				// впрочем, в этом случае можно было бы проверять
				// тип произошедшего события и в случае с перемещением
				// не заканчивать обработку, а как-то отличать
				// операции удаления и перемещения
				watcher.Deleted += (_, __) =>
				{
					// когда файл удалят - отпускаем
					// наш "семафор"
					mre.Set();
				};
				// собственно, удаляем файл и ждем, когда удалят.
				File.Delete(filepath);
				// здесь и далее можем принимать любые
				// необходимые нам действия, так как можем
				// гарантировать, что файл удален.
				mre.Wait(timeout);
			}
		}

		/// <summary>
		/// Rebuilds path to UNC type if it is a local disk network path
		/// </summary>
		/// <param name="path">File path</param>
		/// <returns>Path starting with '\\' for UNC paths, untouched one for others</returns>
		public static string GetUNCPath(string path)
		{
			// UNC paths are returned as they are. Other paths must start with a drive letter and
			// colon; an empty string throws here.
			if (!path.StartsWith(@"\\"))
			{
				// Mapped drives are listed under HKCU\Network\<letter>; a local drive has no key
				// and the path comes back unchanged.
				var key = Registry.CurrentUser.OpenSubKey(@"Network\" + path[0]);
				try
				{
					if (key != null)
					{
						// Strips the "X:" prefix. For example, "Z:\a\b.txt" with RemotePath
						// "\\srv\share" becomes "\\srv\share\a\b.txt".
						return key.GetValue("RemotePath")?.ToString() + path.Remove(0, 2);
					}
				}
				finally
				{
					key?.Dispose();
				}
			}

			return path;
		}

		/// <summary>
		/// Открыть папку в проводнике и выделить данный файл
		/// </summary>
		/// <param name="fileName"></param>
		public static void OpenExplorerAndSelectFile(string fileName)
		{
			// The quotes keep paths with spaces in one argument, so Explorer selects the file
			// instead of splitting the path.
			var argument = "/select, \"" + fileName + "\"";
			Process.Start("explorer.exe", argument);
		}
	}
}
