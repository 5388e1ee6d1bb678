var galleryLoaded = true;
