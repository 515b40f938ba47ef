using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using DeviceWork.DeviceStructure;
using Fensavo;
using ReportDataSet = ReportGenetrator.Ds;
namespace ReportGenetrator
{
	/// <summary>
	/// Класс работы со списком отчётов
	/// </summary>
	public sealed class ReportList
	{
		/// <summary>
		/// Обёртка над БД
		/// </summary>
		private readonly ReportPostGR1 _db;
		/// <summary>
		/// Показывать список для всех объектов
		/// </summary>
		private readonly Boolean _showAllObjList;
		/// <summary>
		/// Инициализировать объект
		/// </summary>
		/// <param name="db">Соединение с системой ТРК_ТВ</param>
		/// <param name="placeId">Объект, для которого получается список</param>
		/// <param name="groupId">Группа параметров</param>
		/// <param name="paramId">Параметр, для которого получается список</param>
		/// <param name="showDiffTime">Показывать список для всех объектов</param>
		/// <param name="placeTypeId">Тип объекта</param>
		public ReportList(ReportPostGR1 db, Int32 placeId, Int32 groupId, Int32 paramId, Boolean showDiffTime, Int32 placeTypeId = -1)
		{
			_db = db;
			PlaceId = placeId;
			ParamId = paramId;
			GroupId = groupId;
			_showAllObjList = showDiffTime;
			_placeTypeId = placeTypeId;
		}
		/// <summary>
		/// ID объекта
		/// </summary>
		public Int32 PlaceId { get; }
		/// <summary>
		/// ID группы параметров
		/// </summary>
		public Int32 GroupId { get; }
		/// <summary>
		/// ID параметра объекта
		/// </summary>
		public Int32 ParamId { get; }
		/// <summary>
		/// ID типа объекта
		/// </summary>
		private Int32 _placeTypeId;
		public Int32 PlaceTypeId
		{
			get
			{
				// Any negative value, including the default -1, triggers one lookup. Zero is taken
				// as a real type id.
				if (_placeTypeId < 0)
					_placeTypeId = _db.GetPlaceInfo(PlaceId).PlaceInfo[0].typ_id;
				return _placeTypeId;
			}
		}
		/// <summary>
		/// Информация по объекту
		/// </summary>
		private Fensavo.DSResPlc.ResPlcDataTable _PlaceResources;
		public Fensavo.DSResPlc.ResPlcDataTable PlaceResources
		{
			get 
			{
				if (_PlaceResources is null)
					_PlaceResources = _PlaceResources = _db.GetPlcResPar(PlaceId).ResPlc;
				return _PlaceResources;
			}
		}
		/// <summary>
		/// Список отчётов за период
		/// </summary>
		private List<ReportInfo> _viewReports;
		public ReportInfo[] ViewReports
		{
			get
			{
				// The list is built once. Callers get a copy, so changes to the returned array do
				// not reach the cache.
				if (_viewReports != null)
				{
					return _viewReports.ToArray();
				}
				_viewReports = new List<ReportInfo>();
				ReportDataSet.PaternRep_cntRow[] pr = _db.LoadReportWithoutCurrentList(PlaceTypeId);
				//добавляет отсев отчетов пользовательских паттернов
				DataTable dt = _db.GetPlaceUserPatterns(PlaceId);
				// With no user patterns for the place, nothing is filtered and every pattern for
				// the place type is kept.
				if (dt != null && dt.Rows.Count > 0)
				{
					var prList = new List<ReportDataSet.PaternRep_cntRow>(pr);
					// Runs backwards so RemoveAt does not shift rows that are still to be checked.
					for (int n = prList.Count - 1; n >= 0; n--)
					{
						Boolean find = false;
						foreach (DataRow myrow in dt.Rows)
						{
							// Rows with a null id_option_place never match, so they cannot keep a
							// pattern.
							if (myrow.IsNull("id_option_place") == false && myrow.Field<Int32>("id_option_place") == prList[n].pat_id)
							{
								find = true;
								break;
							}
						}
						if (find == false)
							prList.RemoveAt(n);
					}
					pr = prList.ToArray();
				}
				// Built-in entries use fixed negative ids, and this one appears only when the
				// place has resources.
				if (PlaceResources.Count > 0)
					_viewReports.Add(new ReportInfo(-1, @"Отчёт о состоянии приборов учёта", @"Отчёт о состоянии приборов учёта"));
				// The comparison entry gets id -3 when no parameter is selected (ParamId < 0),
				// otherwise -2.
				if (_showAllObjList)
					_viewReports.Add(new ReportInfo(ParamId < 0 ? -3 : -2, @"Сравнение параметров по всем выбранным объектам", @"Сравнение параметров по всем выбранным объектам\Отчёты о состоянии приборов учёта\БД"));
				foreach (ReportDataSet.PaternRep_cntRow item in pr)
					_viewReports.Add(new ReportInfo(item.pat_id, item.Name, item.IsCommentNull() ? String.Empty : item.Comment, item.pat_type));
				return _viewReports.ToArray();
			}
		}
		/// <summary>
		/// Список отчётов за текущие сутки
		/// </summary>
		private List<ReportInfo> _currentReports;
		public ReportInfo[] CurrentReports
		{
			get
			{
				if (_currentReports != null)
				{
					return _currentReports.ToArray();
				}
				_currentReports = new List<ReportInfo>();
				var pr = _db.LoadReportForCurrentList(PlaceTypeId);
				//добавляет отсев отчетов пользовательских паттернов
				DataTable dt = _db.GetPlaceUserPatterns(PlaceId);
				if (dt != null && dt.Rows.Count > 0)
				{
					var prList = new List<ReportDataSet.PaternRep_cntRow>(pr);
					for (int n = prList.Count - 1; n >= 0; n--)
					{
						Boolean find = false;
						foreach (DataRow myrow in dt.Rows)
						{
							if (myrow.IsNull("id_option_place") == false && myrow.Field<Int32>("id_option_place") == prList[n].pat_id)
							{
								find = true;
								break;
							}
						}
						if (find == false)
							prList.RemoveAt(n);
					}
					pr = prList.ToArray();
				}
				if (PlaceResources.Count > 0)
					_currentReports.Add(new ReportInfo(-4, @"Состояние горячей линии", @"Состояние горячей линии\Головные учреждения"));
				foreach (ReportDataSet.PaternRep_cntRow item in pr)
					_currentReports.Add(new ReportInfo(item.pat_id, item.Name, item.IsCommentNull() ? String.Empty : item.Comment));
				return _currentReports.ToArray();
			}
		}
		/// <summary>
		/// Информация о развязке архива и параметра объекта
		/// </summary>
		private List<int> _archivesForParameters;
		public Int32[] SupportArchives
		{
			get
			{
				if (_archivesForParameters != null)
				{
					return _archivesForParameters.ToArray();
				}
				_archivesForParameters = new List<int>();
				// Results are positions in this array, not mask values, so reordering it changes
				// what callers receive.
				int[] masks = {
					MaskSupportData.CurrentValue,
					MaskSupportData.HourArhiv,
					MaskSupportData.DayArhiv,
					MaskSupportData.MounthArhiv,
					MaskSupportData.HalfHourhArhiv,
					MaskSupportData.VariableArhiv
				};
				//если тело отчёта содержит таблицу, то показываем все архивы
				foreach (ReportInfo ri in this.ViewReports)
				{
					// Any period report of type 5 makes every archive index, 0 through 5,
					// available at once, and the per-parameter query below is skipped.
					if (ri.report_typ == 5)
					{
						for (int i = 0; i < masks.Length; i++)
							this._archivesForParameters.Add(i);
						return this._archivesForParameters.ToArray();
					}
				}
				var tb = _db.GetSupportedArchiveTypes(PlaceId, GroupId, ParamId);

				for (int i = 0; i < masks.Length; i++)
				{
					// For example, if only the HourArhiv and DayArhiv bits are set, the result is
					// {1, 2}.
					if ((tb & masks[i]) != 0)
						_archivesForParameters.Add(i);
				}
				return _archivesForParameters.ToArray();
			}
		}
		/// <summary>
		/// Информация об отчёте, к которому прикреплён комментарий
		/// </summary>
		public class ReportInfo
		{
			/// <summary>
			/// Комментарий для отчёта
			/// </summary>
			public readonly String Comment;
			/// <summary>
			/// Короткое имя отчёта
			/// </summary>
			public readonly String Name;
			/// <summary>
			/// Идентификатор отчёта
			/// </summary>
			public readonly Int32 Id;
			public readonly Int32 report_typ;
			internal ReportInfo(Int32 id, String name, String comment, Int32 patTyp)
			{
				this.Comment = comment;
				this.Name = name;
				this.Id = id;
				report_typ = patTyp;
			}
			/// <summary>
			/// report_typ stays 0, so entries made this way never trigger the all-archives rule.
			/// </summary>
			internal ReportInfo(Int32 id, String name, String comment)
			{
				this.Comment = comment;
				this.Name = name;
				this.Id = id;
			}
		}
	}
}
