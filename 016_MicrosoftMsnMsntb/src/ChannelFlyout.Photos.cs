namespace Microsoft.Msn.Msntb
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Microsoft.Msn.Toolbar.Common.FlyoutControl;

    public partial class ChannelFlyout
    {
        /// <summary>
        /// Shows the selected photos tab: one photo set per item that has images. Like the
        /// other layouts, an empty result is neither shown nor cached.
        /// </summary>
        private void SetPhotosFeeds(int selectedIndex)
        {
            VerticalTabsItem vTabsItem = this.flyoutContent.VerticalTabsListBox.Items[selectedIndex] as VerticalTabsItem;
            Feed feed = vTabsItem == null ? null : vTabsItem.Data as Feed;
            StandardFlyoutPhotoContent photoContent = new StandardFlyoutPhotoContent();
            bool hasPhotos = false;
            if (feed != null && feed.Items != null)
            {
                foreach (Item item in feed.Items)
                {
                    StandardFlyoutPhotoItem photoItem = new StandardFlyoutPhotoItem();
                    photoItem.Title = item.Title;

                    // A downloaded feed gives each item one image location, a photo list gives
                    // its images.
                    List<string> imageLocations = item.Images.Count > 0 ? item.Images : new List<string> { item.ImageLocation };
                    int photos = 0;
                    foreach (string imageLocation in imageLocations)
                    {
                        BitmapImage image = GetItemImage(imageLocation);
                        if (image != null)
                        {
                            photoItem.AddPhoto(new StandardFlyoutImage { ImageSource = image, ImageCaption = item.Title });
                            photos++;
                        }
                    }

                    // Items without a photo are left out.
                    if (photos > 0)
                    {
                        photoContent.AddPhotoItem(photoItem);
                        hasPhotos = true;
                    }
                }
            }

            this.flyoutWindow.LoadingAnimaion.StopAnimation();
            if (hasPhotos)
            {
                this.flyoutContent.FlyoutContentControl.Content = photoContent;
                this.contentCache[selectedIndex] = photoContent;
            }
            else
            {
                this.flyoutContent.FlyoutContentControl.Content = null;
            }
        }
    }
}
