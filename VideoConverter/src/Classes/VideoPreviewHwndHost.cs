/*
 * Embeds a native video preview window in the WPF tree. HwndHost calls BuildWindowCore, which
 * creates the preview as a child of the given parent handle with the stored skin and effect URIs
 * and returns its native handle. DestroyWindowCore and DisposeInstance both dispose the preview.
 * Preview is null until BuildWindowCore has run.
 */
using System;
using System.Runtime.InteropServices;
using MovieStudio.Interop.VideoPreview;
using System.Windows.Interop;
using System.Windows;

namespace VideoConverter.Classes
{
	class VideoPreviewHwndHost : HwndHost
	{
		private VideoPreview m_videoPreview = null;

		private readonly Peru.Uri m_skinPathUri;
		private readonly Peru.Uri m_effectPathUri;

		public VideoPreviewHwndHost(Peru.Uri skinPathUri, Peru.Uri effectPathUri)
		{
            m_skinPathUri = skinPathUri;
            m_effectPathUri = effectPathUri;
		}

		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			m_videoPreview = new VideoPreview(hwndParent.Handle, m_skinPathUri, m_effectPathUri);
			m_videoPreview.SetControlAlwaysVisible(true);
			// see http://msdn.microsoft.com/en-us/library/ee221050.aspx for details regarding showing/hiding stuff
			m_videoPreview.SetControlsVisible(31); // show and enable everything

			

			// HandleRef keeps the preview object from being collected while the handle is in use.
			return new HandleRef(this.m_videoPreview, m_videoPreview.NativeHandle);
		}

		protected override void DestroyWindowCore(HandleRef hwnd)
		{
			if (m_videoPreview != null)
			{
				m_videoPreview.Dispose(); // release unmanaged resources
			}
		}

		public void DisposeInstance()
		{
			if (m_videoPreview != null)
			{
                // Lets callers release the preview without waiting for WPF to destroy the hosted
                // window.
                m_videoPreview.Dispose(); // release unmanaged resources
			}
		}

		public VideoPreview Preview
		{
			get
			{
				return m_videoPreview;
			}
		}
	}
}
