/*
 * Serves questions, their answers and each user's favorites, on top of a generic async CRUD base
 * that is given "Id" as its key field. Creating a question takes the subject category from the
 * linked camp, assigns a generated id and sets state 1. Listing builds a filtered, sorted and
 * paged query and projects each row into a QuestionDto with a favorite flag for the session user.
 * Answers form a tree through AnswerNo: top-level answers have a null AnswerNo, and replies hold
 * their parent answer's Id. AnswerDtoMap adds a child count and cached user details to each
 * answer, and SelectAnswer lets a question's creator adopt one answer.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web.Mvc;
using Abp.Auditing;
using WeOnlineApp.Authorization.Roles;
using Abp.AutoMapper;
using Abp.Domain.Repositories;
using Abp.Linq.Extensions;
using Abp.Runtime.Caching;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using IwbZero.ToolCommon.Lambda;
using IwbZero.ToolCommon.StringModel;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.Question.Dto;
using WeOnlineApp.TrainingCamp;

namespace WeOnlineApp.Question
{
    /// <summary>
    /// 问题基础信息服务类
    /// </summary>
    [Abp.Authorization.AbpAuthorize]
    [AuditLog("问题")]
    public class QuestionAppService : WeOnlineApp.IwbAsyncCrudAppService<QuestionInfo, QuestionDto, string, IwbPagedRequestDto, QuestionCreateDto, QuestionUpdateDto>, IQuestionAppService
    {
        /// <summary>
        /// 实体仓储类
        /// </summary>
        /// <param name="cacheManager"></param>
        /// <param name="repository"></param>
        /// <param name="qaRepository"></param>
        /// <param name="campRepository"></param>
        /// <param name="userRepository"></param>
        /// <param name="qfRepository"></param>
        public QuestionAppService(ICacheManager cacheManager,
            IRepository<QuestionInfo, string> repository,
            IRepository<QuestionAnswerInfo, string> qaRepository,
            IRepository<CampInfo, string> campRepository,
            IRepository<User, long> userRepository,
            IRepository<QuestionFavoriteInfo> qfRepository) : base(repository, "Id")
        {
            // Besides the base repository, the service keeps the answer, camp, user and favorite
            // repositories and the cache manager, all used by the question-specific methods
            // further down.
            QaRepository = qaRepository;
            CampRepository = campRepository;
            UserRepository = userRepository;
            QfRepository = qfRepository;
            CacheManager = cacheManager;
        }

        /// <summary>
        /// 主键是否自动生成
        /// </summary>
        protected override bool KeyIsAuto { get; set; }

        /// <summary>
        /// One table holds both top-level answers and replies; AnswerNo tells them apart.
        /// </summary>
        protected IRepository<QuestionAnswerInfo, string> QaRepository { get; }
        protected IRepository<CampInfo, string> CampRepository { get; }
        /// <summary>
        /// Favorite rows pair a QuestionNo with a UserId, so a user has at most one favorite per
        /// question as long as Favorite is the only writer.
        /// </summary>
        protected IRepository<QuestionFavoriteInfo> QfRepository { get; }
        protected IRepository<User, long> UserRepository { get; }

        /// <summary>
        /// 用于网页控件的选择列表
        /// </summary>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<List<SelectListItem>> GetSelectList()
        {
            //问题信息
            var questions = await Repository.GetAllListAsync();
            //返回结果
            var tmpR = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    // This placeholder has an empty value and is selected, so a select control
                    // starts with no real question chosen.
                    Text = "请选择...",
                    Value = "",
                    Selected = true
                },
            };

            //绑定列表
            foreach (var item in questions)
            {
                // The whole question table is loaded without a filter; the Id becomes the option
                // value and the Title becomes the label.
                tmpR.Add(new SelectListItem() { Value = item.Id, Text = item.Title });
            }

            //返回
            return tmpR;
        }

        /// <summary>
        /// 用于网页控件的选择列表文字
        /// </summary>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<string> GetSelectStr()
        {
            var questions = await Repository.GetAllListAsync();
            // Builds the same list as GetSelectList, but as HTML option markup.
            var tmpR = "<option value=\"\" selected>请选择...</option>";
            foreach (var item in questions)
            {
                // Both Id and Title are HTML-encoded, so quotes or angle brackets in a title
                // cannot break the attribute or the markup.
                tmpR += "<option value=\"" + System.Net.WebUtility.HtmlEncode(item.Id) + "\">" + System.Net.WebUtility.HtmlEncode(item.Title) + "</option>";
            }
            return tmpR;
        }


        /// <summary>
        /// 新建实体
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [AuditLog("提问")]
        public override async Task Create(QuestionCreateDto input)
        {
            // If CampNo matches no camp, the SubjectCategoryNo sent by the client is kept
            // unchanged.
            var camp = await CampRepository.FirstOrDefaultAsync(a => a.Id == input.CampNo);
            if (camp != null)
            {
                input.SubjectCategoryNo = camp.SubjectType;
            }
            // Any Id sent by the client is replaced by the next Question record id. State 1 is the
            // unanswered state that SelectAnswer later changes to 2.
            input.Id = await AppGuidManager.GetNextRecordIdAsync(WeOnlineApp.DataLibType.Question);
            input.QuestionState = 1;
            await CreateEntity(input);
        }

        /// <summary>
        /// 更新实体
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task Update(QuestionUpdateDto input)
        {
            // All update logic, including the DTO mapping, is handled by the base UpdateEntity.
            await UpdateEntity(input);
        }


        /// <summary>
        /// 删除实体
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task Delete(Abp.Application.Services.Dto.EntityDto<string> input)
        {
            // The delete is handed to the base DeleteEntity with the given Id.
            await DeleteEntity(input);
        }

        /// <summary>
        /// 获取实体列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<Abp.Application.Services.Dto.PagedResultDto<QuestionDto>> GetAll(IwbPagedRequestDto input)
        {
            //获取查询实体集
            var query = CreateFilteredQuery(input);

            //获取查询对象总数
            var tmpCount = await AsyncQueryableExecuter.CountAsync(query);

            //根据查询对象排序
            query = ApplySorting(query, input);

            //划分当前页面查询对象
            query = ApplyPaging(query, input);

            //获取页面数据，转换成dto
            var tmpResult = await AsyncQueryableExecuter.ToListAsync(query.Select(a => new QuestionDto()
            {
                Id = a.Id,
                Title = a.Title,
                QuestionState = a.QuestionState,
                AnswerDateTime = a.AnswerDateTime,
                IsFavorite = a.Favorites.Count(s => s.UserId == AbpSession.UserId) > 0,
                SubjectCategoryNo = a.SubjectCategoryNo,
                SubjectCategoryName = a.SubjectCategory.CategoryName,
                CampName = a.Camp.Name
            }));

            //返回结果
            return new Abp.Application.Services.Dto.PagedResultDto<QuestionDto>(tmpCount, tmpResult);
        }


        /// <summary>
        /// 根据主键Id获取实体dto
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<QuestionDto> GetDto(Abp.Application.Services.Dto.EntityDto<string> input)
        {
            // GetDto and GetDtoById both go through GetEntityById, so they find records the same
            // way.
            var entity = await GetEntity(input);
            return MapToEntityDto(entity);
        }

        /// <summary>
        /// 根据主键Id获取实体dto
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<QuestionDto> GetDtoById(string id)
        {
            var entity = await GetEntityById(id);

            return MapToEntityDto(entity);
        }

        /// <summary>
        /// 根据业务编号获取实体dto
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<QuestionDto> GetDtoByNo(string no)
        {
            // Lookup by business number goes through the overridden GetEntityByNo, which checks
            // the key field name first.
            var entity = await GetEntityByNo(no);

            return MapToEntityDto(entity);
        }

        /// <summary>
        /// 根据主键Id获取实体
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<QuestionInfo> GetEntity(Abp.Application.Services.Dto.EntityDto<string> input)
        {
            // Only the Id of the input is used, so any EntityDto<string> subtype can be passed
            // here, such as FavoriteDto or SelectAnswerDto.
            return await GetEntityById(input.Id);
        }

        /// <summary>
        /// 根据主键Id获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<QuestionInfo> GetEntityById(string id)
        {
            // Returns null instead of throwing when no question has the given id.
            return await Repository.FirstOrDefaultAsync(a => a.Id == id);
        }

        /// <summary>
        /// 根据业务编号获取实体
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<QuestionInfo> GetEntityByNo(string no)
        {
            //没有主键名
            if (string.IsNullOrEmpty(KeyFiledName))
            {
                // Reports an error before the base lookup runs if no key field name is set. The
                // constructor passes "Id" for it.
                ThrowError("NoKeyFieldName");
            }

            return await base.GetEntityByNo(no);
        }

        /// <summary>
        /// 创建带有过滤条件的查询集
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected override IQueryable<QuestionInfo> CreateFilteredQuery(IwbPagedRequestDto input)
        {
            // The includes eager-load the category, camp and favorites that the GetAll projection
            // reads. A null input returns this unfiltered set.
            var tmpR = Repository.GetAllIncluding(a => a.SubjectCategory, a => a.Camp, a => a.Favorites);
            if (input == null)
                return tmpR;
            // The empty-keyword test sits inside the expression so the filter still translates to
            // SQL. For example, KeyWords "math" keeps only rows whose category path contains
            // "math".
            tmpR = tmpR.Where(a => string.IsNullOrEmpty(input.KeyWords) || a.SubjectCategory.CategoryPath.Contains(input.KeyWords));
            // Any non-empty KeyField, whatever its text, limits the list to questions the session
            // user has favorited.
            if (!string.IsNullOrEmpty(input.KeyField))
            {
                //切换我的收藏
                tmpR = tmpR.Where(a => a.Favorites.Count(s => s.UserId == AbpSession.UserId) > 0);
            }
            // Each search entry becomes one LambdaObject. FieldType and ExpType are cast straight
            // to the LambdaHelper enums.
            if (input.SearchList != null && input.SearchList.Count > 0)
            {
                var tmpParams = new List<LambdaObject>();
                foreach (var item in input.SearchList)
                {
                    // Entries with an empty value are dropped, so a blank search box adds no
                    // condition.
                    if (string.IsNullOrEmpty(item.KeyWords))
                        continue;
                    tmpParams.Add(new LambdaObject()
                    {
                        FieldType = (LambdaFieldType)item.FieldType,
                        FieldName = item.KeyField,
                        FieldValue = item.KeyWords,
                        ExpType = (LambdaExpType)item.ExpType
                    });
                }
                var tmpExp = LambdaHelper.GetExp<QuestionInfo>(tmpParams);
                // When LambdaHelper returns no expression, the query is left as it was.
                tmpR = tmpExp == null ? tmpR : tmpR.Where(tmpExp);
            }
            return tmpR;
        }


        /// <summary>
        /// 获取问题详情
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [DisableAuditing]
        public async Task<QuestionDto> GeQuestionDetail(string no)
        {
            // The no argument is matched against the primary key, and the camp, category and
            // answers are loaded in one query.
            var entity = await Repository.GetAllIncluding(a => a.Camp, a => a.SubjectCategory, a => a.AnswerInfos).FirstOrDefaultAsync(a => a.Id == no);
            if (entity == null)
            {
                // On a missing question the error goes through CheckErrors. The null return covers
                // the path where that call returns.
                CheckErrors("未查询到问题!");
                return null;
            }
            // IsFavorite comes from a separate count on favorites because Favorites is not
            // included here. The answer preview keeps only top-level answers and puts adopted ones
            // (state 2) before ordinary ones (state 1), then sorts by descending Id, which for
            // time-stamped ids puts the newest first, and takes at most five.
            return new QuestionDto()
            {
                Id = entity.Id,
                Title = entity.Title,
                QuestionState = entity.QuestionState,
                AnswerDateTime = entity.AnswerDateTime,
                SubjectCategoryNo = entity.SubjectCategoryNo,
                SubjectCategoryName = entity.SubjectCategory.CategoryName,
                IsFavorite = await QfRepository.CountAsync(a => a.QuestionNo == entity.Id && a.UserId == AbpSession.UserId) > 0,
                Camp = entity.Camp,
                CampName = entity.Camp?.Name,
                ContentInfo = entity.ContentInfo,
                Answers = entity.AnswerInfos.Where(a => a.AnswerNo == null).OrderByDescending(a => a.AnswerState).ThenByDescending(a => a.Id)
                    .Skip(0).Take(5).Select(AnswerDtoMap).ToList(),
                CreatorUserId = entity.CreatorUserId
            };
        }

        /// <summary>
        /// 获取回复信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public async Task<List<AnswerDto>> GetChildAnswer(QueryChildAnswerDto input)
        {
            // There are two modes. With no QuestionNo, it returns the replies to AnswerNo;
            // otherwise it returns the top-level answers of QuestionNo.
            var query = QaRepository.GetAll();
            if (input.QuestionNo.IsEmpty())
            {
                query = query.Where(a => a.AnswerNo == input.AnswerNo);
            }
            else
            {
                query = query.Where(a => a.QuestionNo == input.QuestionNo && a.AnswerNo == null);
            }
            // Missing paging values default to Skip 0 and Take 5. For example, Skip 5 with no Take
            // returns the sixth to tenth rows.
            query = query.OrderByDescending(a => a.AnswerState).ThenByDescending(a => a.Id)
                .Skip(input.Skip ?? 0).Take(input.Take ?? 5);
            // Rows are loaded before mapping because AnswerDtoMap runs repository and cache calls,
            // which cannot be translated to SQL.
            return (await query.ToListAsync()).Select(AnswerDtoMap).ToList();
        }

        /// <summary>
        /// Each call runs one synchronous count query for direct replies and one user lookup that
        /// may be served from the cache.
        /// </summary>
        private AnswerDto AnswerDtoMap(QuestionAnswerInfo input)
        {
            var tmpR = ObjectMapper.Map<AnswerDto>(input);
            tmpR.ChildrenCount = QaRepository.Count(a => a.AnswerNo == input.Id);
            var user = QueryUserInfo(input.CreatorUserId);
            // The null-conditional access leaves avatar and names null when the creator user is
            // not found.
            tmpR.ImagePath = user?.AvatarImagePath;
            tmpR.UserName = user?.UserName;
            tmpR.RealName = user?.Name;
            return tmpR;
        }


        /// <summary>
        /// 带缓存获取用户信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private User QueryUserInfo(long? id)
        {
            // The cache key is the user id as text, and the factory runs only on a cache miss.
            // Later calls for the same id reuse the cached User object.
            return CacheManager.GetCache("UserInfoCache").Get($"{id}", () =>
             UserRepository.FirstOrDefault(a => a.Id == id));
        }


        /// <summary>
        /// 添加回复
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [AuditLog("答疑")]
        public async Task<AnswerDto> AddAnswer(AnswerDto input)
        {
            //ID使用时间序列号
            input.Id = $"QA{DateTime.Now:yyyyMMddHHmmssfff}";
            //回复编号为空时置为null
            input.AnswerNo = input.AnswerNo.IsEmpty() ? null : input.AnswerNo;
            //状态为有效
            input.AnswerState = 1;
            // AnswerNo was normalized before mapping because the top-level queries test AnswerNo
            // == null. An empty string would hide the answer from both modes of GetChildAnswer.
            // The Id is "QA" plus a 17-digit local timestamp to the millisecond.
            var answer = ObjectMapper.Map<QuestionAnswerInfo>(input);
            answer = await QaRepository.InsertAsync(answer);
            // Saving first writes the row, so AnswerDtoMap's queries and any fields filled in at
            // save time can see it.
            await CurrentUnitOfWork.SaveChangesAsync();
            return AnswerDtoMap(answer);
        }

        /// <summary>
        /// 收藏问题
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [AuditLog("收藏")]
        public async Task Favorite(FavoriteDto input)
        {
            // FavoriteDto is used as an EntityDto<string>, so its Id names the question.
            var entity = await GetEntity(input);
            if (entity == null)
            {
                CheckErrors("未查询到问题！");
                return;
            }
            // A favorite is added only when none exists for this question and user, which prevents
            // duplicates. Asking to favorite an already favorited question does nothing. A missing
            // session id is stored as 0.
            if (input.IsFavorite && await QfRepository.CountAsync(a => a.QuestionNo == entity.Id && a.UserId == AbpSession.UserId) == 0)
            {
                await QfRepository.InsertAsync(new QuestionFavoriteInfo()
                {
                    QuestionNo = entity.Id,
                    UserId = AbpSession.UserId.GetValueOrDefault()
                });
            }
            else if (!input.IsFavorite)
            {
                // Unfavoriting deletes every matching row, and does nothing if there are none.
                await QfRepository.DeleteAsync(a => a.QuestionNo == entity.Id && a.UserId == AbpSession.UserId);
            }
            await CurrentUnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// 采纳答疑
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [AuditLog("采纳答疑")]
        public async Task SelectAnswer(SelectAnswerDto input)
        {
            // Three checks run in order: the question exists, the session user created it, and the
            // answer exists.
            var entity = await GetEntity(input);
            if (entity == null)
            {
                CheckErrors("未查询到问题！");
                return;
            }
            if (entity.CreatorUserId != AbpSession.UserId)
            {
                CheckErrors("只能采纳自己提出的问题的答疑！");
                return;
            }
            var answer = await QaRepository.FirstOrDefaultAsync(a => a.Id == input.AnswerNo);
            if (answer == null)
            {
                CheckErrors("未查询到答疑！");
                return;
            }
            // Adopting an answer sets the question to state 2, records the answer's Id and the
            // local time, and marks the answer as state 2, which sorts it first in the answer
            // lists.
            entity.QuestionState = 2;
            entity.AnswerNo = answer.Id;
            entity.AnswerDateTime = DateTime.Now;
            await Repository.UpdateAsync(entity);
            answer.AnswerState = 2;
            await QaRepository.UpdateAsync(answer);
            // One save commits the question and answer updates together.
            await CurrentUnitOfWork.SaveChangesAsync();
        }
    }
}
