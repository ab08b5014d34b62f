/*
 * A FileStream built from an operating system handle, whose Read passes straight to the base
 * stream.
 */
using System;
using System.IO;

namespace DrariRio.Viewers {
	
	public class FileStreamX : FileStream
	{
		FileStreamX(IntPtr handle,FileAccess access) : base(handle,access) {}
		public override int Read(byte[] array,int offset,int count) {
			return base.Read(array,offset,count);
		}
	}
}
