/*
 * Fetches paged car brand and model lists from the backend through two ServiceContext instances
 * created once per CarService. Both methods turn a null result, or one whose success flag is
 * false, into an empty list, so callers never receive null from them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace AppClient.Services
{
    public class CarService
    {
        ServiceContext<CarBrandResponse> ctxCarBrand;
        ServiceContext<CarModelsResponse> ctxCarModel;

        public CarService()
        {
            ctxCarBrand = new ServiceContext<CarBrandResponse>();
            ctxCarModel = new ServiceContext<CarModelsResponse>();
        }

        /// <summary>
        /// ServiceUrls.CarBrands places searchText, page and pageSize in the query string. Get also
        /// parses bodies that come with an error status, which is why success is checked as well as
        /// null.
        /// </summary>
        public async Task<List<CarBrandModel>> GetCarBrands(string searchText, int page, int pageSize)
        {
            var response = await ctxCarBrand.Get(ServiceUrls.CarBrands(searchText, page, pageSize));
            if (response != null && response.success)
            {
                return response.items;
            }
            return new List<CarBrandModel>();
        }

        public async Task<List<CarModelModel>> GetCarModelsByBrandsByTypeId(string brandId, string searchText, int page, int pageSize)
        {
            var response = await ctxCarModel.Get(ServiceUrls.CarModelByBrandId(brandId, searchText, page, pageSize));
            if (response != null && response.success)
            {
                return response.items;
            }
            return new List<CarModelModel>();
        }
    }
}
